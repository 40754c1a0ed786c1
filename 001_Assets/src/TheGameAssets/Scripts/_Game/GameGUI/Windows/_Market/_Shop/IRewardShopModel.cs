/*
 * Maps IRequestHeroModel to RequestHeroModel in the IoC container passed to registerServices, so
 * resolving the interface yields that model.
 */
using UnityEngine;

using Common;
using Data;
using Data.GameObjects;
using Data.Server;
using Data.Server.UserInfo;

using Game;
using Server;

namespace GameGUI.Windows.Clan
{
    public class RequestHeroModelReg : Core.IServiceInitializer {
        public RequestHeroModelReg() {}
        public void registerServices(Core.IIoC ioc) {
            ioc.register<IRequestHeroModel, RequestHeroModel>();
        }
    }
}
