/*
 * Binds IClansLibrary to ClansLibrary in the service container.
 */
using UnityEngine;
using Core;
using Common;
using Game;

public class ClansLibraryReg: IServiceInitializer
{
    public void registerServices(IIoC ioc)
    {
        ioc.register<IClansLibrary, ClansLibrary>();
    }
}
