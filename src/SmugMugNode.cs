namespace BackgroundSwitcher
{
    /// <summary>
    /// A folder or album of the user's SmugMug folder tree, as SmugMugFolders lists it. AlbumKey is
    /// set for albums only.
    /// </summary>
    public class SmugMugNode
    {
        public string Title;
        public string NodeID;
        public string AlbumKey;
        public bool HasChildren;
        public SmugMugNodeType NodeType;
    }
}
