using System;

using Data.GameObjects.Clan;


// Библиотека профилей кланов: запрашивает их с сервера и хранит полученные
public interface IClansLibrary
{
    GOClans clans { get; set; }

    void getClans(Action<GOClanInfo> onComplete, params string[] dataId);

    void getClans(Action onComplete, params string[] dataId);

    void removeRequest(Action<GOClanInfo> onComplete, params string[] dataId);

    void clear();
}
