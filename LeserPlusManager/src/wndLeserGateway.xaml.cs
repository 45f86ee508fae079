/*
 * Edit dialog for one tblLGRow, which is bound as DataContext, together with its CP entries. The
 * entries are copied into the separate table _DT_Tmp, and the grid, copy and delete actions work
 * only on that copy. A button asks the gateway for its available COM ports over a duplex net.tcp
 * channel, with this window as the callback object. Apply validates the row and the list, then
 * only sets DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using System.ServiceModel;
using CodaBib;
using System.ServiceModel.Channels;
using System.Data;

namespace LeserPlusManager
{
    /// <summary>
    /// Interaktionslogik für wndLeserGateway.xaml
    /// </summary>
    public partial class wndLeserGateway : Window, ISCLeserCOMEvents
    {
        private List<WPFBrush> _WPFBrushes = new List<WPFBrush>();
        private dsStammdaten.tblLGRow _Row;
        /// <summary>
        /// Working copy of the CP list; nothing in this window writes it back to the row's child
        /// rows.
        /// </summary>
        public dsStammdaten.tblLG_CPDataTable _DT_Tmp = new dsStammdaten.tblLG_CPDataTable();

        public wndLeserGateway(dsStammdaten.tblLGRow pRow)
        {
            InitializeComponent();

            this.Owner = App.Current.MainWindow;

            this._Row = pRow;

            foreach (var cpRow in _Row.GettblLG_CPRows())
            {
                _DT_Tmp.AddtblLG_CPRow(pRow, cpRow.CP);
            }

			// A detached row is not yet in any table and gets a default colour.
			if(_Row.RowState == DataRowState.Detached)
				_Row.Farbe = "BlanchedAlmond";

			this.DataContext = _Row;

			// Builds the colour list by reflection from every static property of Brushes, turning
			// each name back into a brush with BrushConverter.
			foreach (var pi in typeof(Brushes).GetProperties())
			{
				_WPFBrushes.Add(new WPFBrush(pi.Name, (Brush)new BrushConverter().ConvertFromString(pi.Name)));
			}

            this.cmbColors.ItemsSource = _WPFBrushes;
            this.cmbColors.SelectedValue = _Row.Farbe;
            this.dataGrid1.ItemsSource = _DT_Tmp;
            this.txtBez.Focus();
        }

        private void btnGetListOfACP_Click(object sender, RoutedEventArgs e)
        {
			this.lstVerfCP.Items.Clear();
			DuplexChannelFactory<ISCLeserCOM> channel = null;
			try
			{

				// Every message and quota limit is raised to 10,000,000, and transport and message
				// security are set to none.
				NetTcpBinding binding = new NetTcpBinding();
				binding.MaxBufferPoolSize = 10000000;
				binding.MaxBufferSize = 10000000;
				binding.MaxReceivedMessageSize = 10000000;
				binding.ReaderQuotas.MaxArrayLength = 10000000;
				binding.ReaderQuotas.MaxBytesPerRead = 10000000;
				binding.ReaderQuotas.MaxNameTableCharCount = 10000000;
				binding.ReaderQuotas.MaxStringContentLength = 10000000;
				binding.Security.Mode = SecurityMode.None;
				binding.Security.Message.ClientCredentialType = MessageCredentialType.None;
				binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;

				channel = new DuplexChannelFactory<ISCLeserCOM>(
					new InstanceContext(this),
					binding,
					"net.tcp://" + _Row.IP + ":" + _Row.Port.ToString() + "/LeserCOM_2211"
					);

				ISCLeserCOM proxy = channel.CreateChannel();

				// A null answer leaves the list empty.
				string[] ports = proxy.GetListofAvailableCOMPorts();
				if (ports != null)
				{
					foreach (var port in ports)
					{
						this.lstVerfCP.Items.Add(port);
					}
				}
				// The service is told to stop before the factory closes.
				proxy.StopAndClose();
				channel.Close();
			}
			catch (Exception exc)
			{
				// A failed factory cannot be closed normally, so it is aborted.
				if (channel != null)
					channel.Abort();
                MessageBox.Show(exc.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
			}

        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string schnittstelle = (string) lstVerfCP.SelectedItem;
                // The port is added only if _DT_Tmp has no entry with that name, so duplicates are
                // skipped.
                var row = _DT_Tmp.FirstOrDefault(x => x.CP == schnittstelle);
                if (row == null)
                    _DT_Tmp.AddtblLG_CPRow(_Row, schnittstelle);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            mnuDel.IsEnabled = dataGrid1.SelectedItem != null;
            mnuDelAll.IsEnabled = _DT_Tmp.Rows.Count > 0;
        }

        private void mnuDel_Click(object sender, RoutedEventArgs e)
        {
            // Sends Delete to dataGrid1, which applies it to its selected rows.
            ApplicationCommands.Delete.Execute(null, dataGrid1);
        }

        private void mnuDelAll_Click(object sender, RoutedEventArgs e)
        {
            _DT_Tmp.Clear();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The colour is written before the checks, so it stays on the row even when a
                // check fails.
                if (cmbColors.SelectedIndex >= 0)
                    _Row.Farbe = (string)cmbColors.SelectedValue;

                // Columns 1 to 4 are checked by position, each with its own message.
                if (_Row.IsNull(1))
                    throw new Exception(LangStr.LGC12);

                if (_Row.IsNull(2))
                    throw new Exception(LangStr.LGC13);

                if (_Row.IsNull(3))
                    throw new Exception(LangStr.LGC14);

                if (_Row.IsNull(4))
                    throw new Exception(LangStr.LGC15);

                // Name and IP uniqueness in tblLG is checked only for detached rows; an edited
                // existing row is not compared.
                if (_Row.RowState == DataRowState.Detached)
                {
                    var res = AppGlobals.Stammdaten.tblLG.FirstOrDefault(x => x.Bez == _Row.Bez);
                    if (res != null)
                        throw new Exception(LangStr.LGC16);

                    res = AppGlobals.Stammdaten.tblLG.FirstOrDefault(x => x.IP == _Row.IP);
                    if (res != null)
                        throw new Exception(LangStr.LGC17);
                }

                // At least one CP entry is required.
                if (_DT_Tmp.Count <= 0)
                    throw new Exception(LangStr.LGC18);

                this.DialogResult = true;
                this.Close();
            }
            catch (Exception exc)
            {
                AppHelpers.ShowExc(exc);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region ICallback

        /// <summary>
        /// The callbacks do nothing; only StillAlive returns a value, always true.
        /// </summary>
        void ISCLeserCOMEvents.OpenDetectFinished(eLeserTyp pLeserTyp, string pSerienNr, bool pSupportStatus, byte pCommVersion)
        {
        }

        void ISCLeserCOMEvents.CurrCT(string pCT)
        {
        }

        void ISCLeserCOMEvents.ErrOccurred(string pErr)
        {
        }
        
        void ISCLeserCOMEvents.EventsReadFinished(byte[] pDT)
        {
        }

        void ISCLeserCOMEvents.LoadTP_ZS_Finished(byte[] pDSTP_ZS)
        {
        }

        void ISCLeserCOMEvents.SaveTP_ZS_Finished()
        {
        }

        void ISCLeserCOMEvents.LoadCfgFinished7(bool pBit0, bool pBit1, bool pBit2, bool pBit3, bool pBit4, bool pBit5, bool pBit6, bool pBit7, byte pSchaltzeit, bool pSekMin)
        {
        }

        void ISCLeserCOMEvents.SaveCfgFinished()
        {
        }

        void ISCLeserCOMEvents.InitProgress(double pMax)
        {
        }
        
        void ISCLeserCOMEvents.SetProgress(double pValue)
        {
        }
        
        void ISCLeserCOMEvents.SetStatusText(string pStatus)
        {
        }

        bool ISCLeserCOMEvents.StillAlive()
        {
            return true;
        }

        void ISCLeserCOMEvents.TestFinished()
        {
        }

        void ISCLeserCOMEvents.CurrStatus(bool pTaster, bool pRelais)
        {
        }

        void ISCLeserCOMEvents.NewLiveEvent(byte[] pRow)
        {
        }

        void ISCLeserCOMEvents.LoadCfgFinishedJ(byte pModus, ushort pAnzahlTP, ushort pAnzahlEvents, ushort pSchaltdauer, int pTasterMax, int pTPZS, byte[] pOUTFunc)
        {

        }

        void ISCLeserCOMEvents.TerminalReceived(string pLine)
        {
        }
        #endregion



    }

    /// <summary>
    /// Pairs a colour name with its brush for cmbColors.
    /// </summary>
    class WPFBrush
    {
        public WPFBrush(string pName, Brush pTheBrush)
        {
            Name = pName;
            TheBrush = pTheBrush;
        }
        public string Name { get; set; }
        public Brush TheBrush { get; set; }
    }
}
