/*
 * Builds the live view of reader gateways. Each tblLG row gets a MyLGBorder in spLeserGateways,
 * and each channel row of an active gateway gets a ucLeser in ugLeser until the licence limit for
 * readers online at once is reached, with _LeserOnline counting them. Adding, editing or deleting
 * a gateway goes through wndLeserGateway or the border's WantDel event. It then rewrites tblLG and
 * tblLG_CP, saves through AppHelpers.SaveSD_BGTask and rebuilds that border and its readers. The
 * page also lists live events newest first and keeps the expander state and height in the first
 * options row.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CodaBib;
using DataGrid = System.Windows.Controls.DataGrid;

namespace LeserPlusManager
    {
    /// <summary>
    /// Interaction logic for pgOnline.xaml
    /// </summary>
    public partial class pgOnline : Page
        {
        /// <summary>
        /// Read once at construction, so tblOptions must already hold at least one row.
        /// </summary>
        dsStammdaten.tblOptionsRow _OptionsRow = AppGlobals.Stammdaten.tblOptions[0];

        int _LeserOnline = 0;          // es dürfen für alle Lesegeräte zusammengerechnet nur n Leser gleichzeitig online sein.

        System.Data.DataView _DV_LE = new System.Data.DataView(AppGlobals.LiveEvents_DT);
        bool _FirstVis = true;

        public pgOnline()
            {
            InitializeComponent();

            // LiveEvents Expander
            expanderLiveEvents.IsExpanded = _OptionsRow.LE_Expanded;
            rowLiveEvents.Height = new GridLength(_OptionsRow.LE_Height);
            // Applies the restored state; when the area is collapsed, the handler writes back the
            // height just read and switches the row to Auto.
            expanderLiveEvents_ExpandedCollapsed(null, null);
            _DV_LE.Sort = "Wann DESC";
            dgLiveEvents.ItemsSource = _DV_LE;
            dgLiveEvents.Columns[3].SortDirection = System.ComponentModel.ListSortDirection.Descending;
            dgLiveEvents.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Wann", System.ComponentModel.ListSortDirection.Descending));

            btnNewLG.DataContext = AppGlobals.BGJobRuns;

            foreach (dsStammdaten.tblLGRow row in AppGlobals.Stammdaten.tblLG)
                DisplayLG(row, -1);
            }


        void btnNewLG_Click(object sender, RoutedEventArgs e)
            {
            // Licence cap on stored gateways; once it is reached, no dialog opens.
            if (AppGlobals.Stammdaten.tblLG.Rows.Count >= AppGlobals.Licence.AnzLeserGateways)
                {
                MessageBox.Show(LangStr.ILGM + AppGlobals.Licence.AnzLeserGateways + LangStr.LB_LG, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
                }

            // The new row stays detached while the dialog edits it and joins tblLG only if the
            // dialog returns true; cancelling simply drops it.
            dsStammdaten.tblLGRow row = AppGlobals.Stammdaten.tblLG.NewtblLGRow();
            wndLeserGateway wnd = new wndLeserGateway(row);
            if (wnd.ShowDialog().GetValueOrDefault())
                {
                AppGlobals.Stammdaten.tblLG.AddtblLGRow(row);
                row.AcceptChanges();
                if (wnd._DT_Tmp.Rows.Count > 0)
                    {
                    dsStammdaten.tblLG_CPRow rowTMP;
                    foreach (dsStammdaten.tblLG_CPRow rowLG_CP in wnd._DT_Tmp)
                        {
                        // Copies each channel value from the dialog's temporary table into
                        // tblLG_CP as a child of the new gateway.
                        rowTMP = AppGlobals.Stammdaten.tblLG_CP.AddtblLG_CPRow(row, rowLG_CP.CP);
                        rowTMP.AcceptChanges();
                        }
                    }

                AppHelpers.SaveSD_BGTask();
                DisplayLG(row, -1);
                }
            }

        /// <summary>
        /// Inserts the border at pNewPos when it is zero or more and otherwise appends it. For an
        /// active gateway it then adds one ucLeser per channel row. Reaching the limit shows a
        /// message and skips the rest of this gateway's channels. Example: with a limit of 4 and
        /// gateways A and B of 3 channels each, A adds 3, B adds 1 and then stops.
        /// </summary>
        void DisplayLG(dsStammdaten.tblLGRow pRow, int pNewPos)
            {
            MyLGBorder lvB = new MyLGBorder(pRow);

            lvB.Click += lvB_Click;
            lvB.WantDel += lvB_WantDel;

            if (pNewPos >= 0) spLeserGateways.Children.Insert(pNewPos, lvB);
            else spLeserGateways.Children.Add(lvB);

            if (pRow.Activ)
                {
                dsStammdaten.tblLG_CPRow[] cpRows = pRow.GettblLG_CPRows();

                // Jetzt alle Leser inkl Kanäle
                foreach (dsStammdaten.tblLG_CPRow cpRow in cpRows)
                    {
                    if (_LeserOnline >= AppGlobals.Licence.AnzLeserGleichzeitigOnline)
                        {
                        MessageBox.Show(LangStr.ILGM + AppGlobals.Licence.AnzLeserGleichzeitigOnline + LangStr.OM1, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                        }

                    ucLeser uc = new ucLeser(pRow, cpRow);
                    lvB._ucLeserAdded.Add(uc);
                    ugLeser.Children.Add(uc);
                    _LeserOnline++;
                    }
                }
            }

        /// <summary>
        /// Alle angelegten Leser + Kanäle wieder löschen
        /// </summary>
        /// <returns>Position in der StackPanel wo man hinzufügen kann</returns>
        int RemoveLG(MyLGBorder pLG)
            {
            // Each reader leaves the grid, stops its channel communication and frees its slot in
            // _LeserOnline.
            foreach (ucLeser uc in pLG._ucLeserAdded)
                {
                ugLeser.Children.Remove(uc);
                uc.StopChannelComm();
                _LeserOnline--;
                }
            pLG._ucLeserAdded.Clear();

            // The index is taken before removal so lvB_Click can rebuild the border at the same
            // place; a border not in the panel gives -1, which DisplayLG treats as append.
            int idx = spLeserGateways.Children.IndexOf(pLG);
            spLeserGateways.Children.Remove(pLG);
            return idx;
            }


        /// <summary>
        /// Leser wieder aus der Online-Ansicht entfernen
        /// </summary>
        public void RemoveSingleReader(ucLeser pUCLeser, dsStammdaten.tblLG_CPRow pRow)
            {
            // Every child of spLeserGateways is cast to MyLGBorder, and the first border that
            // lists the reader is used. If no border holds the reader, nothing changes, and pRow
            // is not deleted either.
            foreach (object o in spLeserGateways.Children)
                {
                MyLGBorder lvb = (MyLGBorder)o;
                int idx = lvb._ucLeserAdded.IndexOf(pUCLeser);
                if (idx >= 0)
                    {
                    lvb._ucLeserAdded.RemoveAt(idx);
                    ugLeser.Children.Remove(pUCLeser);
                    _LeserOnline--;
                    pUCLeser.StopChannelComm();
                    pRow.Delete();
                    pRow.AcceptChanges();
                    break;
                    }
                }
            }


        /// <summary>
        /// The dialog edits the live row. On OK, the old border and its readers are torn down
        /// first, every channel row is replaced by those from the dialog's temporary table, and the
        /// data is saved. The gateway is then rebuilt at its old position, which checks the licence
        /// limit again. On cancel, RejectChanges reverts the row's unaccepted changes.
        /// </summary>
        void lvB_Click(MyLGBorder pLGBorder, dsStammdaten.tblLGRow pRow)
            {
            wndLeserGateway wnd = new wndLeserGateway(pRow);
            if (wnd.ShowDialog().GetValueOrDefault())
                {
                int idx = RemoveLG(pLGBorder);

                pRow.AcceptChanges();
                // zuerst die LG_CP Rows wegschmeissen
                dsStammdaten.tblLG_CPRow[] cpRows = pRow.GettblLG_CPRows();
                foreach (dsStammdaten.tblLG_CPRow lg_cpRow in cpRows)
                    {
                    // Delete followed by AcceptChanges removes the row from the table outright
                    // instead of leaving it marked as deleted.
                    lg_cpRow.Delete();
                    lg_cpRow.AcceptChanges();
                    }

                if (wnd._DT_Tmp.Rows.Count > 0)
                    {
                    dsStammdaten.tblLG_CPRow newLG_cpRow;
                    foreach (dsStammdaten.tblLG_CPRow lg_cpRow in wnd._DT_Tmp)
                        {
                        newLG_cpRow = AppGlobals.Stammdaten.tblLG_CP.AddtblLG_CPRow(pRow, lg_cpRow.CP);
                        newLG_cpRow.AcceptChanges();
                        }
                    }

                AppHelpers.SaveSD_BGTask();
                DisplayLG(pRow, idx);
                }
            else
                {
                pRow.RejectChanges();
                }
            }


        /// <summary>
        /// Same teardown as an edit, after which the gateway row is removed from tblLG and the
        /// master data is saved.
        /// </summary>
        void lvB_WantDel(MyLGBorder pLGBorder, dsStammdaten.tblLGRow pRow)
            {
            RemoveLG(pLGBorder);
            pRow.Delete();
            pRow.AcceptChanges();
            AppHelpers.SaveSD_BGTask();
            }




        /// <summary>
        /// Public so the events page can call it. It requires the licence flag
        /// EreignisseHolenMoeglich, then asks every reader in ugLeser to fetch its latest events
        /// and passes the caller's sender and args along.
        /// </summary>
        public void mnuAllLeser_ReadNewEvents_Click(object sender, RoutedEventArgs e)
            {
            if (!AppGlobals.Licence.EreignisseHolenMoeglich)
                {
                MessageBox.Show(LangStr.OM2, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
                }

            foreach (object o in ugLeser.Children)
                {
                ucLeser uc = o as ucLeser;
                uc.mnuFetchLastEvents_Click(sender, e);
                }
            }


        void mnuAllLeser_WriteAllData_Click(object sender, RoutedEventArgs e)
            {
            foreach (object o in ugLeser.Children)
                {
                ucLeser uc = o as ucLeser;
                // Forwards to every reader in ugLeser; no licence flag is checked here.
                uc.mnuWriteAllData_Click(sender, e);
                }
            }




        private void ContextMenuUFG_Opened(object sender, RoutedEventArgs e)
            {
            mnuAllLeser_ReadNewEvents.IsEnabled = (ugLeser.Children.Count > 0);
            }


        private void CommandBinding_CutExecuted(object sender, ExecutedRoutedEventArgs e)
            {
            // Re-issues Cut to every reader with the same parameter; without a parameter, nothing
            // is sent.
            if (e.Parameter != null)
                foreach (object o in ugLeser.Children)
                    ApplicationCommands.Cut.Execute(e.Parameter, (IInputElement)o);
            }


        private void CommandBinding_CLExecuted(object sender, ExecutedRoutedEventArgs e)
            {
            foreach (object o in ugLeser.Children)
                ApplicationCommands.CorrectionList.Execute(e.Parameter, (IInputElement)o);
            }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
            if ((bool)(e.NewValue))
                {
                // On the first showing with no gateways, a background task waits one second and
                // then opens wAutoDetection on the UI thread through the dispatcher. If the dialog
                // returns true, every gateway then in tblLG is displayed. _FirstVis is cleared at
                // once, so the offer is made only once.
                if (_FirstVis)
                    {
                    if (AppGlobals.Stammdaten.tblLG.Count <= 0)
                        Task.Factory.StartNew(() =>
                            {
                            Thread.Sleep(1000);
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                if (new wAutoDetection().ShowDialog().GetValueOrDefault())
                                    foreach(dsStammdaten.tblLGRow row in AppGlobals.Stammdaten.tblLG)
                                       DisplayLG(row, -1);
                                }));
                            });

                    _FirstVis = false;
                    }
                }
            else
                {
                lock (AppGlobals.Stammdaten)
                    {
                    _OptionsRow.LE_Expanded = expanderLiveEvents.IsExpanded;
                    // A collapsed row has GridLength.Auto, whose Value is 1, so saving it would
                    // later restore a row 1 unit high; the height is therefore stored only while
                    // the area is expanded.
                    if (expanderLiveEvents.IsExpanded)
                        _OptionsRow.LE_Height = rowLiveEvents.Height.Value;
                    _OptionsRow.AcceptChanges();
                    }
                }
            }

        private void expanderLiveEvents_ExpandedCollapsed(object sender, RoutedEventArgs e)
            {
            // Expanding restores the saved height with a minimum of 50. Collapsing first stores
            // the current height and then lets the row size to its content.
            if (expanderLiveEvents.IsExpanded)
                {
                rowLiveEvents.Height = new GridLength(_OptionsRow.LE_Height);
                rowLiveEvents.MinHeight = 50;
                }
            else
                {
                lock (AppGlobals.Stammdaten)
                    {
                    _OptionsRow.LE_Height = rowLiveEvents.Height.Value;
                    _OptionsRow.AcceptChanges();
                    }
                rowLiveEvents.Height = GridLength.Auto;
                rowLiveEvents.MinHeight = 0;
                }
            splitterLiveEvents.Visibility = expanderLiveEvents.IsExpanded ? Visibility.Visible : Visibility.Collapsed;
            }





        public void DisconnectAll()
            {
            // Stops channel communication on every reader but leaves them in ugLeser and leaves
            // _LeserOnline unchanged.
            foreach (object o in ugLeser.Children)
                {
                ucLeser uc = o as ucLeser;
                uc.StopChannelComm();
                }
            }
        }
    }
