using UnityEngine;
using Core;
using Common.Serialization;
using Common;
using Game;
using Platform.Library.ClientUnity.ObjectSerialization;

public class ClansLibraryReg: IServiceInitializer
{
    public void registerServices(IIoC ioc)
    {
        ioc.register<IClansLibrary, ClansLibrary>();
    }
}
