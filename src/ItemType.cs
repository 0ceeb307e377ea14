namespace ORSMPad
{
    /// <summary>
    /// What a launcher entry points at. Blank is an empty slot.
    /// </summary>
    public enum ItemType
    {
        Blank,
        Application,
        Folder,
        File,
        Url
    }
}
