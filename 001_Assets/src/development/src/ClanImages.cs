/*
 * Loads clan colour, background and emblem templates from clan_images.json when constructed. A
 * null read leaves an empty ClanImgObj whose three lists are null. Each template pairs an id with
 * either a hex colour or an image name.
 */
using System.Collections.Generic;
using Platform.Storage;
using Common;

public class ClanImages
{
    private const string FilePath = "clan_images.json";

    public ClanImgObj clanImagesGO; 

    public ClanImages(ILog log, ISimpleDiskStorage simpleStorage)
    {
        var settings = simpleStorage.readObject<ClanImagesFile>(FilePath);

        clanImagesGO = (settings != null) ? settings.objects : new ClanImgObj();
    }

    public class ColourTemplate
    {
        public string id;
        public string colorHex;
    }

    public class ImageTemplate
    {
        public string id;
        public string image_name;
    }

    public class ClanImagesFile
    {
        public ClanImgObj objects;
    }

    public class ClanImgObj
    {
        public List<ColourTemplate> colours;
        public List<ImageTemplate> backgrounds;
        public List<ImageTemplate> emblems;
    }
}
