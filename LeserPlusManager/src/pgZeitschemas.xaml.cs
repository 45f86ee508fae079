/*
 * Edits time schemas held in three linked global tables: dataGrid1 lists the tblZeitschema1
 * headers, and selecting one filters dataGrid2 (tblZeitschema2 time windows) and dataGrid3
 * (tblZeitschema3 date ranges) to rows whose ID equals the header's ID. Table events keep
 * tblTPPerson and tblLeser in step: renaming a schema rewrites the names stored there, deleting
 * one clears them, and editing a window, a range or the header column at ordinal 3 sets Update on
 * readers using the schema. tblTPPerson is read as column pairs from index 4, a schema name and a
 * flag, where pair n belongs to tblLeser row n. New schemas get default child rows, and all
 * schemas can be exported as semicolon-separated text.
 */
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Globalization;
using Microsoft.Win32;
using CodaBib;


namespace LeserPlusManager
{
	public partial class pgZeitschemas : Page
	{
		/// <summary>
		/// Index in _DV1 of the row most recently added, recorded by _DV1_ListChanged so the New
		/// command can select the schema it just created.
		/// </summary>
		private int _NewIdx = 0;
		private cZeitschemaConverter2 _ZeitschemaConverter2;

		/// <summary>
		/// Each view wraps one global table; the child views _DV2 and _DV3 are narrowed by
		/// RowFilter to the header selected in dataGrid1.
		/// </summary>
		private System.Data.DataView _DV3 = new System.Data.DataView(AppGlobals.Stammdaten.tblZeitschema3); 
		private System.Data.DataView _DV2 = new System.Data.DataView(AppGlobals.Stammdaten.tblZeitschema2);
		private System.Data.DataView _DV1 = new System.Data.DataView(AppGlobals.Stammdaten.tblZeitschema1);
		/// <summary>
		/// Filter put on both child views at start and whenever the header selection clears.
		/// </summary>
		private string _DV23_RF = "ID=0";

		/// <summary>
		/// Lookup lists of value byte and display text that feed the combo box columns of the
		/// grids; they belong to this page only.
		/// </summary>
		private dsTmp.tblStdMinDataTable _DT_Std = new dsTmp.tblStdMinDataTable();
		private dsTmp.tblStdMinDataTable _DT_Min = new dsTmp.tblStdMinDataTable();
		private dsTmp.tblStdMinDataTable _DT_SF = new dsTmp.tblStdMinDataTable();
		private dsTmp.tblStdMinDataTable _DT_Tag = new dsTmp.tblStdMinDataTable();
		private dsTmp.tblStdMinDataTable _DT_Monat = new dsTmp.tblStdMinDataTable();
		private dsTmp.tblStdMinDataTable _DT_Jahr = new dsTmp.tblStdMinDataTable();
		/// <summary>
		/// One dialog instance is reused, so its FileName carries over between exports.
		/// </summary>
		private SaveFileDialog _SaveDlg = new SaveFileDialog() { Filter = "CSV Dateien (*.csv)|*.csv" };


		public pgZeitschemas()
		{
			this.InitializeComponent();
			this._ZeitschemaConverter2 = (cZeitschemaConverter2)this.FindResource("cZeitschemaConverter21");

			// These handlers sit on the shared global tables, so they fire for changes made
			// anywhere in the program, not only through this page's grids.
			AppGlobals.Stammdaten.tblZeitschema1.ColumnChanging += new DataColumnChangeEventHandler(this.tblZeitschema1_ColumnChanging);
			AppGlobals.Stammdaten.tblZeitschema1.ColumnChanged += new DataColumnChangeEventHandler(this.tblZeitschema1_ColumnChanged);
			AppGlobals.Stammdaten.tblZeitschema2.RowChanged += new DataRowChangeEventHandler(this.tblZeitschema2_RowChanged);
			AppGlobals.Stammdaten.tblZeitschema3.RowChanged += new DataRowChangeEventHandler(this.tblZeitschema3_RowChanged);


			// Special function choices; the labels match GetSFBez, so grid and CSV export show the
			// same text.
			this._DT_SF.AddtblStdMinRow((byte)eZSSonderFunktion.Keine, LangStr.SF_Keine);
			this._DT_SF.AddtblStdMinRow((byte)eZSSonderFunktion.SF00, LangStr.SF_00);
			this._DT_SF.AddtblStdMinRow((byte)eZSSonderFunktion.FF, LangStr.SF_FF);
			this._DT_SF.AddtblStdMinRow((byte)eZSSonderFunktion.SF07, LangStr.SF_07);
			this.dgcSonderfunktion.ItemsSource = this._DT_SF;

			this._DV1.ListChanged += _DV1_ListChanged;
			this.dataGrid1.ItemsSource = this._DV1;

			// Hours 0..23 and minutes 0..59 keep the number as value and show it two-digit, e.g. 7
			// becomes "07".
			for (byte i = 0; i < 24; i++) { this._DT_Std.AddtblStdMinRow(i, i.ToString("00")); }
			this.dgcStdVon.ItemsSource = this._DT_Std;
			this.dgcStdBis.ItemsSource = this._DT_Std;

			for (byte i = 0; i < 60; i++) { this._DT_Min.AddtblStdMinRow(i, i.ToString("00")); }
			this.dgcMinVon.ItemsSource = this._DT_Min;
			this.dgcMinBis.ItemsSource = this._DT_Min;

			for (byte i = 1; i <= 31; i++) { this._DT_Tag.AddtblStdMinRow(i, i.ToString("00")); }
			this.dgcTagVon.ItemsSource = this._DT_Tag;
			this.dgcTagBis.ItemsSource = this._DT_Tag;

			// MonthNames is zero-based, so value 1 shows the first month name of the current
			// culture.
			for (byte i = 1; i <= 12; i++) { this._DT_Monat.AddtblStdMinRow(i, CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[i - 1]); }
			this.dgcMonatVon.ItemsSource = this._DT_Monat;
			this.dgcMonatBis.ItemsSource = this._DT_Monat;

			// Years are stored as two digits 10..31 and shown with a "20" prefix, e.g. 15 shows as
			// "2015".
			for (byte i = 10; i <= 31; i++) { this._DT_Jahr.AddtblStdMinRow(i, "20" + i.ToString("00")); }
			this.dgcJahrVon.ItemsSource = this._DT_Jahr;
			this.dgcJahrBis.ItemsSource = this._DT_Jahr;


			// Child views allow editing only; their rows are added by the New command, not from
			// the grids.
			this._DV2.RowFilter = this._DV23_RF;
			this._DV3.RowFilter = this._DV23_RF;
			this._DV2.AllowDelete = false;
			this._DV2.AllowEdit = true;
			this._DV2.AllowNew = false;
			this._DV3.AllowDelete = false;
			this._DV3.AllowEdit = true;
			this._DV3.AllowNew = false;
			this.dataGrid2.ItemsSource = this._DV2;
			this.dataGrid3.ItemsSource = this._DV3;
		}

		private void tblZeitschema3_RowChanged(object sender, DataRowChangeEventArgs e)
		{
			// Only in-place edits count: the Add and Commit actions raised when the New command
			// adds and accepts rows pass through, so creating a schema marks no reader.
			if (e.Action == DataRowAction.Change)
			{
				dsStammdaten.tblZeitschema3Row r = e.Row as dsStammdaten.tblZeitschema3Row;
				this.UpdateLeserUpdateHacken(r.tblZeitschema1Row.Bez);
			}
		}

		private void tblZeitschema2_RowChanged(object sender, DataRowChangeEventArgs e)
		{
			// Same rule for time windows: an edited row marks each reader that uses its parent
			// schema.
			if (e.Action == DataRowAction.Change)
			{
				dsStammdaten.tblZeitschema2Row r = e.Row as dsStammdaten.tblZeitschema2Row;
				this.UpdateLeserUpdateHacken(r.tblZeitschema1Row.Bez);
			}
		}

		private void tblZeitschema1_ColumnChanged(object sender, DataColumnChangeEventArgs e)
		{
			// Only the column at ordinal 3 triggers marking; Detached rows, not yet part of the
			// table, are skipped.
			if (e.Column.Ordinal == 3)
			{
					dsStammdaten.tblZeitschema1Row r = e.Row as dsStammdaten.tblZeitschema1Row;
					if (r.RowState != DataRowState.Detached)
						this.UpdateLeserUpdateHacken(r.Bez);
			}
		}

		private void tblZeitschema1_ColumnChanging(object sender, DataColumnChangeEventArgs e)
		{		
			// ColumnChanging runs before the value is stored, so r.Bez still holds the old name
			// while ProposedValue holds the new one; that is what lets the loop find references by
			// the old name.
			if (e.Column.Ordinal == 1)
			{
				dsStammdaten.tblZeitschema1Row r = e.Row as dsStammdaten.tblZeitschema1Row;
				if (r.RowState != DataRowState.Detached)
				{
					string s = e.ProposedValue as string;
					// An empty name is refused by putting the old name back as proposed value,
					// which leaves nothing to rename.
					if (s == string.Empty) { e.ProposedValue = r.Bez; s = r.Bez; }
					if (s != r.Bez) 
					{
						// Walks the name column of every tblTPPerson pair (4, 6, 8, ...) and
						// rewrites the old name to the new one in each person row, committing each
						// changed row at once.
						for (int i = 4; i < AppGlobals.Stammdaten.tblTPPerson.Columns.Count; i+=2)
						{
							foreach (dsStammdaten.tblTPPersonRow r2 in AppGlobals.Stammdaten.tblTPPerson)
							{
								if (!r2.IsNull(i) && Convert.ToString(r2[i]) == r.Bez) 
								{ 
									r2[i] = s;
									r2.AcceptChanges();
								}
							}
						}
					}
				}
			}
		}

		private void _DV1_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.ItemAdded)
			{
				this._NewIdx = e.NewIndex;
			}
		}

		private void CommandBinding_DeleteCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (this.IsLoaded)
			{
				// Only a single selected header outside the first two grid positions may be
				// deleted; before the page is loaded CanExecute keeps its default of false.
				e.CanExecute = this.dataGrid1.SelectedItems.Count == 1 && this.dataGrid1.SelectedIndex != 0 && this.dataGrid1.SelectedIndex != 1;
			}
		}

		private void CommandBinding_DeleteExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.dataGrid1.SelectedItems.Count == 1 && this.dataGrid1.SelectedIndex != 0 && this.dataGrid1.SelectedIndex != 1)
			{
				// The loop covers the one selected row; it is read from SelectedItems before
				// Delete removes it from the view.
				for (int i = this.dataGrid1.SelectedItems.Count - 1; i >= 0; i--) {
					dsStammdaten.tblZeitschema1Row r1 = (dsStammdaten.tblZeitschema1Row)((DataRowView)this.dataGrid1.SelectedItems[i]).Row;
					// All references must be cleared while r1.Bez is still readable, since a row's
					// values can no longer be read after Delete.
					foreach (dsStammdaten.tblTPPersonRow r2 in AppGlobals.Stammdaten.tblTPPerson)
					{
						for (int j = 4; j < AppGlobals.Stammdaten.tblTPPerson.Columns.Count; j += 2)
						{
							if (!r2.IsNull(j) && Convert.ToString(r2[j]) == r1.Bez)
							{
								r2[j] = Convert.DBNull;
								// If the pair's flag was set, the reader of that pair, tblLeser
								// row (j-4)/2, e.g. j=8 gives row 2, has AnzTPGesetzt lowered by
								// one but never below zero, and CorrectionList is sent to the
								// transponder frame's content with that reader as parameter.
								if (!r2.IsNull(j + 1) && Convert.ToBoolean(r2[j + 1]))
								{
									dsStammdaten.tblLeserRow r3 =  AppGlobals.Stammdaten.tblLeser[(j - 4) / 2];
									if (r3.AnzTPGesetzt > 0) 
									{ 
										r3.AnzTPGesetzt--;
										r3.AcceptChanges(); 
									}
									ApplicationCommands.CorrectionList.Execute(r3, (IInputElement)((MainWindow)App.Current.MainWindow).frmTransponder.Content);
								}
								r2[j + 1] = Convert.DBNull;
							}
						}
						r2.AcceptChanges();
					}
					// Delete followed by AcceptChanges removes the row from the table outright
					// instead of leaving it in Deleted state.
					r1.Delete();
					r1.AcceptChanges();
				}
			}
		}

		private void CommandBinding_NewCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void CommandBinding_NewExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Refuses a new schema once the table holds as many rows as the licence's
			// AnzZeitschemas allows.
			if (AppGlobals.Stammdaten.tblZeitschema1.Rows.Count >= AppGlobals.Licence.AnzZeitschemas)
			{ 
				MessageBox.Show(LangStr.ILGM + AppGlobals.Licence.AnzZeitschemas.ToString() + LangStr.LB_ZS, 
					string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			wZSTyp frm = new wZSTyp();
			// wZSTyp picks the schema type; cancelling the dialog adds nothing.
			if (frm.ShowDialog().GetValueOrDefault())
			{
				int i;
				string s;
				dsStammdaten.tblZeitschema1Row r1;
				// Draws random names until one is unused: Next(UInt16.MaxValue) gives 0..65534,
				// written as four hex digits, e.g. 4660 gives "Zeitschema_1234".
				do 
				{
					i = AppGlobals.Rnd.Next(System.UInt16.MaxValue);
					s = "Zeitschema_" + i.ToString("X4");
					r1 = AppGlobals.Stammdaten.tblZeitschema1.FirstOrDefault(x => x.Bez == s);
				}
				while (r1 != null);

				eZSTyp t = frm.rbNurZeitfenster.IsChecked.GetValueOrDefault() ? eZSTyp.NurZeitfenster : eZSTyp.DatumUndZeitfenster;
				r1 = AppGlobals.Stammdaten.tblZeitschema1.AddtblZeitschema1Row(s, (byte)t, (byte)eZSSonderFunktion.Keine);
				r1.AcceptChanges();

				// A window-only schema gets four default windows and a date schema two, each with
				// values 0, 0, 23, 59 and all seven flags true.
				int j = t == eZSTyp.NurZeitfenster ? 4 : 2;
				for (int k = 0; k < j; k++)
				{
					dsStammdaten.tblZeitschema2Row r2 = AppGlobals.Stammdaten.tblZeitschema2.AddtblZeitschema2Row(r1, 0, 0, 23, 59, true, true, true, true, true, true, true);
					r2.AcceptChanges();
				}

				if (t == eZSTyp.DatumUndZeitfenster)
				{
					// Date schemas also get two default ranges with values 1, 1, 10 and 31, 12,
					// 31.
					for (int k = 0; k < 2; k++)
					{
						dsStammdaten.tblZeitschema3Row r3 = AppGlobals.Stammdaten.tblZeitschema3.AddtblZeitschema3Row(r1, 1, 1, 10, 31, 12, 31);
						r3.AcceptChanges();
					}
				}
				// _NewIdx was set by _DV1_ListChanged when the header row was added, so this
				// selects and scrolls to the new schema.
				this.dataGrid1.SelectedIndex = this._NewIdx;
				this.dataGrid1.ScrollIntoView(this.dataGrid1.SelectedItems[0]);
			}
		}

		private void dataGrid1_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			DataRowView rv = e.Row.Item as DataRowView;
			dsStammdaten.tblZeitschema1Row r = rv.Row as dsStammdaten.tblZeitschema1Row;

			// Rows with ID -1 or -2 cannot be edited; the column at display index 2 is editable
			// only for date-and-window schemas.
			if (r.ID == -1 || r.ID == -2) { e.Cancel = true; }
			if (e.Column.DisplayIndex == 2 && r.Typ != (byte)eZSTyp.DatumUndZeitfenster) { e.Cancel = true; }
		}

		private void dataGrid2_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			DataRowView rv = e.Row.Item as DataRowView;
			dsStammdaten.tblZeitschema2Row r = rv.Row as dsStammdaten.tblZeitschema2Row;

			if (r.ID == -1 || r.ID == -2) { e.Cancel = true; }
		}

		private void dataGrid3_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			DataRowView rv = e.Row.Item as DataRowView;
			dsStammdaten.tblZeitschema3Row r = rv.Row as dsStammdaten.tblZeitschema3Row;

			if (r.ID == -1 || r.ID == -2) { e.Cancel = true; }
		}
	
		private void dataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected; the child views then fall back to
			// _DV23_RF.
			if (this.dataGrid1.SelectedIndex >= 0)
			{
				dsStammdaten.tblZeitschema1Row r = (dsStammdaten.tblZeitschema1Row)(((DataRowView)this.dataGrid1.SelectedItem).Row);
				// Child rows carry their header's ID in their own ID column, so a header with ID 5
				// shows the rows matching "ID = 5"; the date grid is enabled only for
				// DatumUndZeitfenster schemas.
				this._DV2.RowFilter = "ID = " + r.ID.ToString();
				this._DV3.RowFilter = "ID = " + r.ID.ToString();
				this.dataGrid3.IsEnabled = r.Typ == (byte)eZSTyp.DatumUndZeitfenster;
			}
			else 
			{
				this._DV2.RowFilter = this._DV23_RF;
				this._DV3.RowFilter = this._DV23_RF;
			}
		}

		#region DataGridCELL-Fokusfix

		// setzt Fokus auf eine DataGridCell falls die Cell noch nicht Fokussiert ist
		// wird benötigt, da ansonsten bei einem Einfachklick in eine Cell dies nicht zum Ändern geführt hat

		private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DataGridCell cell = sender as DataGridCell;
			// Cells already editing or read-only are left alone so the click keeps its normal
			// behaviour.
			if (!cell.IsEditing && !cell.IsReadOnly)
			{
				if (!cell.IsFocused)
				{
					cell.Focus();
				}
				if (!cell.IsSelected)
				{
					cell.IsSelected = true;
				}
			}
		}
		#endregion DataGridCELL-Fokusfix

		private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Saving runs only when the page becomes hidden; becoming visible returns at once.
			if ((bool)e.NewValue) { return; }
			AppHelpers.SaveSD_BGTask();
		}

		private void dataGrid1_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
		{
			// When the selection sits on the last grid item, both child grids are redrawn as the
			// row edit ends.
			if (this.dataGrid1.SelectedIndex == this.dataGrid1.Items.Count - 1)
			{
				this.dataGrid2.Items.Refresh();
				this.dataGrid3.Items.Refresh();
			}
		}

		private void UpdateLeserUpdateHacken(string pZeitschema)
		{
			int j = 0;
			// i walks the name column of each tblTPPerson pair and j counts pairs, so j is the
			// matching tblLeser index: i=4 gives reader 0, i=6 reader 1.
			for (int i = 4; i < AppGlobals.Stammdaten.tblTPPerson.Columns.Count; )
			{
				bool b = false;
				foreach (dsStammdaten.tblTPPersonRow r in AppGlobals.Stammdaten.tblTPPerson)
				{
					// A reader is marked when any person row holds this schema name with its flag
					// true; null cells never match, and readers that don't match keep their
					// current Update value.
					if (!r.IsNull(i) && !r.IsNull(i + 1) && Convert.ToString(r[i]) == pZeitschema && Convert.ToBoolean(r[i + 1])) { b = true; break;  }
				}

				if (b) 
				{ 
					dsStammdaten.tblLeserRow r2 = AppGlobals.Stammdaten.tblLeser[j];
					r2.Update = true;
					r2.AcceptChanges();
				}
				i += 2;
				j++;
			}
		}

		/// <summary>
		/// Same labels as the _DT_SF lookup; any other value gives LangStr.Unbekannt.
		/// </summary>
		private string GetSFBez(eZSSonderFunktion pSF)
		{
			switch (pSF)
			{
				case eZSSonderFunktion.Keine: return LangStr.SF_Keine;
				case eZSSonderFunktion.SF00: return LangStr.SF_00;
				case eZSSonderFunktion.FF: return LangStr.SF_FF;
				case eZSSonderFunktion.SF07: return LangStr.SF_07;
				default: return LangStr.Unbekannt;
			}
		}

		private string GetSFBez(byte pSF)
		{
			return this.GetSFBez((eZSSonderFunktion)pSF);
		}

		private void btnExport_Click(object sender, RoutedEventArgs e)
		{
			if (this._SaveDlg.ShowDialog().GetValueOrDefault())
			{
				try
				{
					// FileMode.Create overwrites an existing file; any failure while writing is
					// shown through AppHelpers.ShowExc instead of propagating.
					using (FileStream fs = new FileStream(this._SaveDlg.FileName, FileMode.Create, FileAccess.Write))
					{
						using (StreamWriter sw = new StreamWriter(fs))
						{
							sw.WriteLine("Bezeichnung;Typ;Sonderfunktion;Tag Von;Monat Von;Jahr Von;Tag Bis;Monat Bis;Jahr Bis;Std. Von;Min. Von;Std. Bis;Min. Bis;Montag;Dienstag;Mittwoch;Donnerstag;Freitag;Samstag;Sonntag");
							// Headers follow dataGrid1's current item order; a date schema first
							// gets one line per date range, then every schema gets one line per
							// time window.
							foreach (var x in this.dataGrid1.Items)
							{
								dsStammdaten.tblZeitschema1Row r = ((DataRowView)x).Row as dsStammdaten.tblZeitschema1Row;
								if (r.Typ == (byte)eZSTyp.DatumUndZeitfenster)
								{
									dsStammdaten.tblZeitschema3Row[] aZ3 = r.GettblZeitschema3Rows();
									if (aZ3 != null) 
									{
										foreach (dsStammdaten.tblZeitschema3Row rZ3 in aZ3)
										{
											sw.Write(r.Bez);
											sw.Write(';');
											// The type label comes from the page's converter
											// resource instance.
											sw.Write(this._ZeitschemaConverter2.Convert(r.Typ, typeof(string), null, CultureInfo.InvariantCulture));
											sw.Write(';');
											sw.Write(this.GetSFBez(r.Sonderfunktion));
											sw.Write(';');
											sw.Write(rZ3.TagVon);
											sw.Write(';');
											sw.Write(rZ3.MonatVon);
											sw.Write(';');
											sw.Write(rZ3.JahrVon);
											sw.Write(';');
											sw.Write(rZ3.TagBis);
											sw.Write(';');
											sw.Write(rZ3.MonatBis);
											sw.Write(';');
											sw.Write(rZ3.JahrBis);
											// Date lines end after the year field, without the
											// time columns.
											sw.WriteLine();
										}
									}
								}
								dsStammdaten.tblZeitschema2Row[] aZ2 = r.GettblZeitschema2Rows();
								foreach(dsStammdaten.tblZeitschema2Row rZ2 in aZ2)
								{
									sw.Write(r.Bez);
									sw.Write(';');
									sw.Write(this._ZeitschemaConverter2.Convert(r.Typ, typeof(string), null, CultureInfo.InvariantCulture));
									sw.Write(';');
									sw.Write(this.GetSFBez(r.Sonderfunktion));
									// Seven separators leave the six date fields empty, so StdVon
									// lands in field ten under "Std. Von".
									sw.Write(";;;;;;;");
									sw.Write(rZ2.StdVon);
									sw.Write(';');
									sw.Write(rZ2.MinVon);
									sw.Write(';');
									sw.Write(rZ2.StdBis);
									sw.Write(';');
									sw.Write(rZ2.MinBis);
									sw.Write(';');
									// Weekday flags are written as bool text, True or False.
									sw.Write(rZ2.Montag);
									sw.Write(';');
									sw.Write(rZ2.Dienstag);
									sw.Write(';');
									sw.Write(rZ2.Mittwoch);
									sw.Write(';');
									sw.Write(rZ2.Donnerstag);
									sw.Write(';');
									sw.Write(rZ2.Freitag);
									sw.Write(';');
									sw.Write(rZ2.Samstag);
									sw.Write(';');
									sw.Write(rZ2.Sonntag);
									sw.WriteLine();
								}
							}
						}
					}
				}
				catch (Exception me)
				{
					AppHelpers.ShowExc(me);
				}
			}
    	}
	}
}
