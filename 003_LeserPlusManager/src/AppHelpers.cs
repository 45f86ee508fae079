using System;
using System.Threading.Tasks;
using System.Windows;

namespace LeserPlusManager
{
    public static class AppHelpers // globale Hilfsfunktionen
    {
        public static void ShowExc(Exception ex)
        {
            MessageBox.Show(ex.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Saves the Stammdaten in the background, counted in AppGlobals.BGJobRuns; the task ends when the file is written.
        /// </summary>
        public static Task SaveSD_BGTask()
        {
            AppGlobals.BGJobRuns.BGJob_Inc();
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    lock (AppGlobals.Stammdaten)
                    {
                        CodaBib.GeneralFunctions.SaveSerObj(AppPaths.StammdatenDat, AppGlobals.Stammdaten, true, false);
                    }
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => ShowExc(ex)));
                }
                finally
                {
                    // counted down on the UI thread, so that a UI thread waiting for this task cannot block it
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => AppGlobals.BGJobRuns.BGJob_Dec()));
                }
            });
        }
    }
}
