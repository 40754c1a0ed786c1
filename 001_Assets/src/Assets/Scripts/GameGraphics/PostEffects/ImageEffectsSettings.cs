/*
 * Plain data for bloom, depth of field and lookup-table image effects, plus a resources library
 * for those settings. The library is registered in the IoC container under
 * ISimpleResourcesLibrary<ImageEffectsSettings> and passes the Settings/ImageEffects path and the
 * root name "settings" to its base class.
 */
using Core;
using UnityEngine;

namespace GameGraphics.PostEffects
{
	public class ImageEffectsSettings
	{
		public class Bloom
		{
			public string tint;
			public float treshold;
			public float intensity;
		}

		public class Dof
		{
			public float farStart;
			public float farEnd;
			public float farMaxCoC;
		}

		public class Lut
		{
			public string texture;
			public float contribution;
		}

		public Bloom bloom;
		public Dof dof;
		public Lut lut;
	}

	public class ImageEffectsSettingsLibraryServiceInitializer : IServiceInitializer
	{
		public void registerServices (IIoC ioc)
		{
			ioc.register<Game.ISimpleResourcesLibrary<ImageEffectsSettings>, ImageEffectsSettingsLibrary> ();
		}
	}

	public class ImageEffectsSettingsLibrary : Game.SimpleResourcesLibrary<ImageEffectsSettings>
	{
		private const string TemplatesFilePath = "Settings/ImageEffects";

	    public ImageEffectsSettingsLibrary(ILog log, Platform.Storage.ISimpleResourcesStorage simpleStorage) : base(log, simpleStorage, TemplatesFilePath)
	    {
	    }

        protected override string rootName { get { return "settings"; } }
    }
}
