/*
 * Screen-mode controller that reports a fixed full-screen mode with no switching; its virtual
 * members let subclasses supply real behaviour.
 */
namespace BrivaRix.Common.Managers
{
    public class FullScreenController
    {
        public virtual bool IsScreenModeChangeSupported
        {
            get { return false; }
        }

        public virtual bool IsFullScreen
        {
            get { return true; }
        }

        public virtual void Init()
        {
            
        }

        public virtual void SwitchFullScreen()
        {
            
        }
    }
}
