/*
 * XML-serialisable settings record pairing a picture source with a position; the copy constructor
 * copies both fields.
 */
namespace BackgroundSwitcher
{
    #region Using directives


    #endregion

    #region PictureMode

    public class PictureMode : XmlBase
    {
        #region Fields

        public BackgroundSwitcherMode       PictureSource;
        public Position                      Position;

        #endregion

        #region Construction

        public PictureMode()
        {
        }

        public PictureMode(PictureMode rhs)
        {
            PictureSource = rhs.PictureSource;
            Position      = rhs.Position;
        }
        #endregion
    }

    #endregion
}
