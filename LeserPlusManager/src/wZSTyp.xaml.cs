using System;
using System.Windows;

namespace LeserPlusManager
{
    /// <summary>
    /// Asks for the type of a new time schema; rbNurZeitfenster checked means time windows only, else date and time windows.
    /// </summary>
    public partial class wZSTyp : Window
    {
        public wZSTyp()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.Title = LangStr.ZST1;
            rbNurZeitfenster.Content = LangStr.NurZF;
            txtNurZeitfenster.Text = LangStr.ZST2 + Environment.NewLine + LangStr.ZST3 + Environment.NewLine + LangStr.ZST4;
            rbDatumUndZeitfenster.Content = LangStr.DatumUndZF;
            txtDatumUndZeitfenster.Text = LangStr.ZST5 + Environment.NewLine + LangStr.ZST6 + Environment.NewLine + LangStr.ZST7;
            btnOK.Content = LangStr.Anlegen;
            btnCancel.Content = LangStr.Abbrechen;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
