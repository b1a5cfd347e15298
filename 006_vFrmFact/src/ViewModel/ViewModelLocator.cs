/*
 * Keeps one MainViewModel in a static field shared by every locator instance, creating it on
 * construction or on first read, and creating a fresh one after ClearMain has cleaned it up.
 */
using GalaSoft.MvvmLight;

namespace vFrmFact.ViewModel
{
    public class ViewModelLocator
    {
        private static MainViewModel _main;

        public ViewModelLocator()
        {
            CreateMain();
        }

        public static MainViewModel MainStatic
        {
            get
            {
                if (_main == null)
                {
                    CreateMain();
                }

                return _main;
            }
        }

        public MainViewModel Main
        {
            get
            {
                return MainStatic;
            }
        }

        public static void ClearMain()
        {
            if (_main != null)
            {
                // Cleanup runs before the field is cleared, so the old service is released before
                // the next read of MainStatic builds a new view model.
                _main.Cleanup();
                _main = null;
            }
        }

        public static void CreateMain()
        {
            if (_main == null)
            {
                _main = new MainViewModel();
            }
        }

        public static void Cleanup()
        {
            ClearMain();
        }
    }
}
