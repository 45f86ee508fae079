/*
 * Holds the program's German user-interface texts as public static string fields, grouped by the
 * menus, dialogs and reader messages named in the group comments. The static constructor runs
 * once, before any member is used. It copies each string field's initial value into Defaults,
 * keyed by the field's name. GetValue and SetValue then read and overwrite those same fields by
 * name through reflection, so any text can be replaced at run time while Defaults keeps the
 * built-in wording. Several fragments carry leading or trailing spaces and punctuation, so callers
 * can put numbers or names between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LeserPlusManager
{
    /// <summary>
    /// The class is static and never instantiated. Every text field is public, static and not
    /// readonly, so code can assign a text directly as well as through SetValue, and GetValue sees
    /// either kind of change.
    /// </summary>
    static public class LangStr
    {
        //Menü Datei
        public static string Datei = "Datei";
        /// <summary>
        /// Field names double as the lookup keys for GetValue, SetValue and Defaults, and the
        /// lookup is case-sensitive. Renaming a field therefore changes the key that every caller
        /// or stored replacement text must use, while changing only the value keeps the key stable.
        /// </summary>
        public static string Hilfe = "Hilfe";
        public static string Einstellungen = "Einstellungen";
        public static string ImportOld1DB = "Importieren der alten LeserPlus Manager 1.x Datenbank";
        public static string DBSave = "Datenbank sichern...";
        public static string DBRestore = "Datenbank rücksichern...";
        public static string AppEnd = "Beenden";
        public static string HelpPPP = "Hilfe...";
        public static string CheckUpdatePPP = "Auf Update prüfen...";
        public static string LizenzInfo = "Lizenz Info";
        public static string Info = "Info";
        //AccordionItem Header Online
        public static string Online = "Online";
        //AccordionItem Header Leser
        public static string Leser = "Leser";
        /// <summary>
        /// The value, not the field name, is what appears as a header. Replacing the value through
        /// SetValue changes the visible text without touching the key.
        /// </summary>
        public static string Transponder = "Transponder";
        public static string Personen = "Personen";
        public static string Zeitschemas = "Zeitschemas";
        public static string Ereignisse = "Ereignisse";
        public static string LeserGatewaysDP = "Leser Gateways:";
        public static string Neu = "Neu";
        //DG Ereignisse
        public static string LiveEvents = "Live Events";
        public static string Name = "Name";
        public static string Wann = "Wann";
        public static string Berechtigung = "Berechtigung";
        public static string SchaltEreignis = "Schalt Ereignis";
        /// <summary>
        /// Begins with a space so that a number placed directly in front stays separated. For
        /// example, 3 followed by OM1 reads "3 Leser die Gleichzeitig Online sein können."
        /// </summary>
        public static string OM1 = " Leser die Gleichzeitig Online sein können.";
        public static string OM2 = "Ihre Lizenz gestattet es Ihnen nicht Ereignisse zu holen.";
        /// <summary>
        /// These values already end with a colon. A caller that appends its own separator after one
        /// of them would show two.
        /// </summary>
        public static string BezeichnungDP = "Bezeichnung:";
        public static string TypDP = "Typ:";
        public static string AktTPPersonDP = "Akt. TP/Person:";
        public static string RelaisDP = "Relais:";
        public static string TasterStatusDP = "Taster Status:";
        public static string Ein = "Ein";
        public static string Aus = "Aus";
        //UC Leser
        public static string MenuPPP = "Menü...";
        /// <summary>
        /// UCL1 to UCL29 are numbered rather than named, so only the value shows their meaning.
        /// UCL6 to UCL10, UCL15 to UCL17 and UCL21 to UCL23 are separate lines of longer messages
        /// and only read as sentences when shown together in order.
        /// </summary>
        public static string UCL1 = "Initialisierung";
        public static string UCL2 = "Verbindung getrennt";
        public static string UCL3 = "Timeout - Keine Antwort von Leser Gateway";
        public static string UCL4 = "TP Hinzufügen";
        public static string UCL5 = "Neue Ereignisse holen...";
        public static string UCL6 = "ACHTUNG: Es werden sämtliche Ereignisse dieses Lesers ausgelesen.";
        public static string UCL7 = "*** Es werden nur die Ereignisse im angegebenen Datumsbereich genommen. ***";
        public static string UCL8 = "Beim schreiben in die Datenbank wird auf Duplikate geprüft.";
        public static string UCL9 = "Der gesamte Vorgang dauert mehrere Minuten.";
        public static string UCL10 = "Möchten Sie fortfahren?";
        public static string UCL11 = "Alle Ereignisse holen mit Datumsfilter...";
        public static string UCL12 = "Alle Ereignisse holen...";
        public static string UCL13 = "Ereignisse auf Duplikate prüfen...";
        public static string UCL14 = "Ereignisse in DB speichern...";
        public static string UCL15 = "Achtung: Die Daten in diesem Leser und der Datenbank sind unterschiedlich.";
        public static string UCL16 = "Ggf. Sollten Sie zuerst 'Alle Daten schreiben' ausführen.";
        public static string UCL17 = "Möchten Sie dennoch fortfahren?";
        public static string UCL18 = "Alle Daten lesen...";
        public static string UCL19 = "Hole Parameter...";
        public static string UCL20 = "Alle Daten schreiben...";
        /// <summary>
        /// Ends with ": " so that whatever follows, such as a reader's name, stays separated from
        /// the label.
        /// </summary>
        public static string UCL21 = "Dem Leser: ";
        public static string UCL22 = "Sind zuviele Transponder zugeordnet.";
        public static string UCL23 = "Bitte verringern Sie zunächst die Anzahl der Zuordnungen.";
        /// <summary>
        /// UCL24 and UCL25 begin with ": " so they read as a suffix after a preceding name, giving
        /// "X: Zeitschema JahrVon &gt; JahrBis" for a name X.
        /// </summary>
        public static string UCL24 = ": Zeitschema JahrVon > JahrBis";
        public static string UCL25 = ": Zeitschema Dauer > 7 Jahre";
        public static string UCL26 = "Schreibe Parameter...";
        /// <summary>
        /// One long warning held in a single field. A replacement text supplied through SetValue
        /// has to fit the same place on screen.
        /// </summary>
        public static string UCL27 = "Das Terminal dient zur direkten Kommunikation mit dem ausgewählten Lesegerät. Bitte verwenden Sie das Terminal nur wenn Sie mit dem Kommunikationsprotokoll des Lesegerätes vertraut sind. Eine unsachgemäße Verwendung kann die Funktion und die Daten des Lesegerätes verändern bzw. einschränken.";
        public static string UCL28 = "Verbunden mit Leser";
        public static string UCL29 = "Verbindungs Fehler zum Leser Gateway";
        //UC Leser Menu
        public static string UCLM1 = "Erneut Verbinden zu diesem Leser";
        public static string UCLM2 = "Verbindung trennen zu diesem Leser";
        public static string UCLM3 = "Diesen Leser aus Online Maske entfernen";
        public static string UCLM4 = "Diesen Leser zur Datenbank hinzufügen";
        public static string UCLM5 = "Diesen Transponder zur Datenbank hinzufügen";
        public static string UCLM6 = "Hingehaltene Transponder automatisch zur Datenbank hinzufügen";
        public static string UCLM7 = "Gehe zu Transponder in Datenbank";
        public static string UCLM8 = "Neue Ereignisse holen von diesem Leser";
        public static string UCLM9 = "Ereignisse holen mit Datums Auswahl von diesem Leser";
        public static string UCLM10 = "Alle Ereignisse holen von diesem Leser";
        public static string UCLM11 = "Alle Daten (TP, Zeitschemas, Parameter) lesen von diesem Leser";
        public static string UCLM12 = "Alle Daten (TP, Zeitschemas, Parameter) schreiben auf diesen Leser";
        public static string UCLM13 = "Terminal";
        public static string UCLM14 = "Parameter von diesem Leser ansehen/verändern";
        public static string UCLM15 = "Transponder Daten: Ablaufdatum (z. B. für Gäste)";
        //Accordion Events Header
        public static string NachLeserFiltern = "Nach Leser filtern:";
        public static string Filtern = "Filtern";
        public static string AlleAnzeigen = "Alle Anzeigen";
        /// <summary>
        /// Button and action captions for the event list header.
        /// </summary>
        public static string AlleLeser_NeueEventsHolen = "Alle Leser: Neue Ereignisse holen";
        public static string AktuelleAnsichtExportieren = "Aktuelle Ansicht exportieren";
        //Acc Ev ContextMenu
        public static string CMDelMarkedEvents = "Markierte Ereignisse löschen aus Datenbank";
        public static string CMDellAllEvents = "Alle Ereignisse löschen aus Datenbank";
        //EventBits
        public static string EB0 = "Zutritt verweigert";
        public static string EB1 = "Zutritt zur Zeit verweigert";
        public static string EB2 = "Zutritt gestattet";
        public static string Unbekannt = "Unbekannt";
        //SchaltEreignisse
        public static string SE1 = "Relais unverändert";
        public static string SE2 = "Transponder kommt ins Feld";
        public static string SE3 = "Relais wurde eingeschaltet";
        public static string SE4 = "Transponder verläßt Feld";
        public static string SE5 = "Relais wurde ausgeschaltet";
        public static string SE6 = "Transponder im Feld gehalten";
        public static string SE7 = "Taster Max. Zeit überschritten";
        //contextMenu
        public static string Loeschen = "Löschen";
        public static string Kopieren = "Kopieren";
        public static string Berecht = "Berecht.";
        public static string Update = "Update";
        //UC Leserdaten
        public static string Lesertyp = "Lesertyp";
        public static string Bezeichnung = "Bezeichnung";
        public static string Seriennummer = "Seriennummer";
        public static string Parameter = "Parameter";
        //Leser Comboboxen
        public static string TTTPBerCop = "Transponder Berechtigungen/Einstellungen kopieren";
        public static string TTLeserTPBer = "Leser <-> Transponder Berechtigungen";
        //LeserNamen
        public static string LN_4p = "Leser 4+";
        public static string LN_7 = "Leser 7";
        public static string LN_72 = "Leser 8_7_2";
        public static string LN_8_EH = "Leser 8_EH";
        public static string LN_72D = "Leser 8_7_2_D";
        public static string LN_8JZF = "Leser 8J ZF";
        public static string LN_8JDT = "Leser 8J DT";
        public static string LN_ACUT_BORCHERS = "Acut-Borchers";
        //Events UC
        public static string Suchen = "Suchen";
        public static string Sortierung = "Sortierung";
        public static string aufheben = "aufheben";
        //Name
        public static string Bemerkung = "Bemerkung";
        /// <summary>
        /// Column and caption texts for the name and remark fields.
        /// </summary>
        public static string ZSNameExport = "Zeitschema Name exportieren";
        public static string NameBemerkung = "Name Bemerkung";
        //##UC Zuordnungen##
        //Tastenbeschriftungen
        public static string AlleTPZuordnen = "Alle Transponder zuordnen";
        public static string AlleZuordAufheben = "Alle Zuordnungen aufheben";
        //Messagebox
        public static string TPM1 = "Dieser Leser hat seine max. Anzahl TP Zuordnungen erreicht!";
        public static string TPM2 = "Dieser TP ist bereits vorhanden.";
        //##UC Zeitschemas (Zeitschemadaten)##
        public static string Typ = "Typ";
        public static string Sonderfunktion = "Sonderfunktion";
        public static string TagVon = "Tag Von";
        public static string MonatVon = "Monat Von";
        public static string JahrVon = "Jahr Von";
        public static string TagBis = "Tag Bis";
        public static string MonatBis = "Monat Bis";
        public static string JahrBis = "Jahr Bis";
        public static string StdVon = "Std. Von";
        public static string MinVon = "Min. Von";
        public static string StdBis = "Std. Bis";
        public static string MinBis = "Min. Bis";
        public static string Montag = "Montag";
        public static string Dienstag = "Dienstag";
        public static string Mittwoch = "Mitwoch";
        public static string Donnerstag = "Donnerstag";
        public static string Freitag = "Freitag";
        public static string Samstag = "Samstag";
        public static string Sonntag = "Sonntag";
        public static string SF_Keine = "Keine";
        public static string SF_00 = "Keine Berechtigung";
        public static string SF_FF = "Immer Berechtigt";
        public static string SF_07= "Jährliche Wiederholung";
        //Transponder Hinzufügen
        public static string TPHinzufuegen = "Transponder hinzufügen";
        public static string TransponderNr = "Transponder Nr:";
        //PersonenZuordnung
        public static string PersonenZuordnung = "Personen Zuordnung";
        //Berechtigungen Kopieren
        public static string BerCopy = "Berechtigungen kopieren";
        //Gemeinsame Buttons in Sub Masken
        public static string Abbrechen = "Abbrechen";
        public static string Uebernehmen = "Übernehmen";
        //ANTP
        public static string ATP1 = "Ungültige TP Länge";
        public static string ATP2 = "Ungültige TP Nr.";

        //##### UC App Options #####
        public static string AppOptions = "Anwendungs Einstellungen";
        /// <summary>
        /// The ranges such as [0-255] and [10-65535] are only part of the wording. Nothing in this
        /// class checks them, so a changed limit elsewhere also needs this text edited. AO2 and AO3
        /// state the same range in two formats.
        /// </summary>
        public static string AO1 = "Anzahl Ereignisse laden beim Verbinden [0-255]";
        public static string AO2 = "Maximale Anzahl Ereignisse [10-65535]";
        public static string Sonstiges = "Sonstiges";
        public static string Sprache = "Sprache";
        public static string AO3 = "Maximale Anzahl Ereignisse: 10-65535";
        public static string AutoDetection = "Automatische Erkennung";
        /// <summary>
        /// AE1 to AE3 are consecutive lines of one hint about detecting a reader on a COM port.
        /// </summary>
        public static string AE1 = "Es ist momentan kein Leser konfiguriert.";
        public static string AE2 = "Sie können hier automatisch erkennen lassen";
        public static string AE3 = "an welchem COM-Port ein Leser ist.";
        public static string Pruefen = "Prüfen";
        public static string AE4 = "Lokaler Rechner";
        public static string AE5 = "TEST ABGESCHLOSSEN!";
        /// <summary>
        /// AE6 and AE7 begin with a space so a preceding count or port name stays separated; AE8
        /// ends with one for a following port name.
        /// </summary>
        public static string AE6 = " angeschlossene(r) Leser erkannt";
        public static string AE7 = " angeschlossen";
        public static string AE8 = "Teste: ";

        //### UC CopyLeserBerechtigungen ###
        public static string CLB1 = "Transponder Berechtigungen/Einstellungen kopieren";
        public static string CLB2 = "Von Leser";
        public static string CLB3 = "An Leser";
        public static string CLB4 = "Transponder Berechtigungen";
        public static string CLB5 = "Konfiguration/Parameter";
        /// <summary>
        /// Refusal messages used when source and target readers differ, followed by confirmations
        /// that permissions or settings were copied.
        /// </summary>
        public static string CLB6 = "Leser sind unterschiedlich: Zeitfenster<->Datum Transponder Berechtigungen Kopieren nicht möglich.";
        public static string CLB7 = "Leser sind unterschiedlich: Leser J<->Leser 7 Einstellungen Kopieren nicht möglich.";
        public static string CLB8 = "Transponder Berechtigungen wurden übernommen.";
        public static string CLB9 = "Einstellungen/Parameter wurden übernommen.";

        //### UC DongleManager ###
        public static string DM1 = "Installierte Lizenz";
        public static string DM2 = "Verbleibende Laufzeit (Tage)";
        public static string DM3 = "Anforderungs-Status";
        public static string DM4 = "Demoversion (nicht lizenziert)";
        public static string DM5 = "Lizenzanforderung noch nicht übermittelt";
        public static string DM6 = "Übermittelt am";
        public static string DM7 = "Programm im";
        public static string DM8 = "Demo Modus starten";
        public static string DM9 = "Lizenz anfordern";
        public static string DM10 = "Programm beenden";
        //### UC LeserConfig ###
        public static string Schliessen = "Schließen";
        public static string LC1 = "Leser Konfiguration (Parameter)";
        /// <summary>
        /// The bit numbers are part of the displayed label text. LC8 and LC9 both name Bit 1, each
        /// with its own wording.
        /// </summary>
        public static string LC2 = "Sende Ereignis Bit 7";
        public static string LC3 = "Taste Tag 0 Bit 6";
        public static string LC4 = "Taste Relais Aus Bit 5";
        public static string LC5 = "Relais Schalten Bit 4";
        public static string LC6 = "Speicher Modus Bit 3";
        public static string LC7 = "Unberechtigte Abspeich. Bit 2";
        public static string LC8 = "Retrigger Bit 1";
        public static string LC9 = "Auto Aus Bit 1";
        public static string LC10 = "EinAus <Modus> Impuls Bit 0";
        public static string LC11 = "Akt. PC-Zeit für Leser";
        /// <summary>
        /// Both messages state limits in their wording: LC13 gives 1-127 and LC35 gives 1-65535 for
        /// the switching time. The values are independent keys.
        /// </summary>
        public static string LC12 = "Bit 5 & Bit 6 dürfen nicht zusammen gesetzt werden. Siehe Beschreibung.";
        public static string LC13 = "Schaltzeit muss zwischen 1-127 liegen.";
        public static string Schaltzeit = "Schaltzeit";
        public static string AusLeserLaden = "Aus Leser laden";
        public static string InLeserSpeichern = "In Leser speichern";
        public static string InDBSpeichern = "In DB speichern";
        public static string SekP = "Sek.";
        public static string MinP = "Min.";
        public static string Modus = "Modus";
        public static string LC20 = "Impuls (Schaltzeit)";
        public static string LC21 = "Ein/Aus (Toggle)";
        public static string LC22 = "Kein Retriggern";
        public static string LC23 = "Schaltzeitverläng. (Retrigger)";
        public static string LC24 = "Transponder schaltet Ein&Aus";
        public static string LC25 = "TP Ein & TP o. Schaltzeit Aus";
        public static string Zeiten = "Zeiten";
        public static string LC26 = "Schaltdauer [1-65535 Sek]";
        /// <summary>
        /// LC27 and LC28 are two lines of one label, and LC28 carries the range and the meaning of
        /// 0.
        /// </summary>
        public static string LC27 = "Zeit bis Taster Status anfängt Rot zu blinken falls";
        public static string LC28 = "aktiv [0-65535 Sek.] (0=deaktiviert)";
        public static string LC29 = "Anzahl Transponder / Anzahl Ereignisse";
        public static string LC30 = "Ein- und Ausgangs Funktionen";
        public static string OUT2 = "OUT2";
        public static string OUT3 = "OUT3";
        public static string OUT4 = "OUT4";
        public static string OUT5 = "OUT5";
        public static string OUT6 = "OUT6";
        public static string RELAIS = "RELAIS";
        public static string TASTER = "TASTER";
        public static string LC31 = "Signal für LCD Display";
        /// <summary>
        /// LC32 and LC33 are the two halves of one hyphenated word, shown on separate lines, so
        /// replacing one usually means replacing both.
        /// </summary>
        public static string LC32 = "Inver-";
        public static string LC33 = "tieren";
        public static string LC34 = "Zur Feineinstellung Links/Rechts des Reiters klicken";
        public static string LC35 = "Schaltzeit muss zwischen 1-65535 liegen.";
        /// <summary>
        /// LC36 and LC37 form one warning, shown when the number of transponders or events is
        /// changed.
        /// </summary>
        public static string LC36 = "Achtung! Sie haben die Anzahl TP/Events geändert.";
        public static string LC37 = "Sie sollten VORHER die Ereignisse auslesen und MÜSSEN NACH DER ÄNDERUNG UNBEDINGT 'Alle Daten schreiben' ausführen!";
        public static string LC38 = "Transp. Zeitsperre [0-65535 Sek.] (0=deaktiviert)";
        /// <summary>
        /// Choices for output functions (LCOF) and button functions (LCTF), shown as list entries.
        /// </summary>
        public static string LCOF1 = "Keine Funktion";
        public static string LCOF2 = "Ein: Transponder Berechtigt / Taster";
        public static string LCOF3 = "Transponder im Feld";
        public static string LCOF4 = "Transponder im Feld: Berechtigt";
        public static string LCOF5 = "Transponder im Feld: Unbekannt";
        public static string LCOF6 = "TP im Feld: Zeitschema passt nicht";
        public static string LCOF7 = "Nicht ansteuern";
        public static string LCOF8 = "Transponder im Feld: Zeitsperre";
        public static string LCTF1 = "Keine Funktion, pure Anzeige";
        public static string LCTF2 = "Wie ein berechtigter Transponder";
        public static string LCTF3 = "Relais und damit verb. Ausgänge aus";
        //### UC LeserGatwayDetail
        public static string HinzufuegenPPP = "Hinzufügen >>>";
        public static string PPPEntfernen = "<<< Entfernen";
        //### UC LeserGatwayDetail (nochmal)
        public static string LTBE1 = "Der Leser hat die maximale Anzahl Transponder erreicht.";
        //### Utils Lizenz rangeANPassungen
        public static string Vorname = "Vorname";
        public static string Nachname = "Nachname";
        public static string Firma = "Firma";
        public static string TelNr = "TelNr";
        public static string eMail = "eMail";
        public static string LizenzWunsch = "Lizenz Wunsch";
        public static string LA1 = "Die Lizenz-Anforderung kann nur einmalig ausgeführt werden!";
        public static string LA2 = "Bitte führen Sie diese Lizenz-Anforderung nur am endgültig zur";
        public static string LA3 = "Nutzung bestimmten Rechner(PC) aus und wenn Sie bereits eine Lizenz";
        public static string LA4 = "erworben haben.";
        public static string LA5 = "Auf Testrechnern nutzen Sie daher nur die jetzige Demoversion.";
        public static string LA6 = "Ansonsten würde Ihre Lizenz verbraucht werden.";
        public static string LA7 = "Felder mit * sind Pflichtfelder und müssen zwingend ausgefüllt werden.";
        /// <summary>
        /// Error texts for a failed licence request, followed by the informational lines LAI1 to
        /// LAI6 about its status.
        /// </summary>
        public static string LAF1 = "Fehler beim verarbeiten der Lizenz Anforderung. Bitte versuchen Sie es später nochmal.";
        public static string LAF2 = "Fehler beim Senden der Lizenz Anforderung. Bitte versuchen Sie es später nochmal.";
        public static string LAI1 = "Ihre Lizenz Anfrage wurde übermittelt.";
        public static string LAI2 = "Es liegt noch keine Lizenz für Sie bereit.";
        public static string LAI3 = "Sie werden automatisch benachrichtigt, sobald Sie Ihre Lizenz erhalten.";
        public static string LAI4 = "Starten Sie die Software solange im Demo Modus.";
        public static string LAI5 = "Ihre gewünschte Lizenz wurde Ihnen jetzt zugewiesen.";
        public static string LAI6 = "Weitere Information finden Sie unter Hilfe->Lizenz Info.";
        //### UC LizenzInfo ###
        public static string LI1 = "Anzahl Leser Gateways";
        public static string LI2 = "Anzahl Leser glzt. Online";
        public static string LI3 = "Anzahl Leser";
        public static string LI4 = "Anzahl Transponder";
        public static string LI5 = "Anzahl Personen";
        public static string LI6 = "Anzahl Zeitschemas";
        public static string LI7 = "Ereignisse holen möglich";
        public static string LI8 = "Ablaufdatum";
        public static string Unbegrenzt = "Unbegrenzt";
        public static string Ja = "Ja";
        public static string Nein = "Nein";
        public static string Demo = "Demo";
        public static string Dongle = "Dongle";
        public static string KundenNr = "KundenNr";
        public static string RechnungsNr = "RechnungsNr";
        public static string Art = "Art";
        public static string Standard = "Standard";
        public static string Business = "Business";
        public static string Premium = "Premium";
        public static string Sonderfall = "Sonderfall";
        //#### UC LeserGatwayEdit
        public static string LGC1 = "Leser Gateway Konfiguration";
        /// <summary>
        /// LGC2 to LGC8 are form labels. LGC12 to LGC18 are validation messages for the gateway
        /// dialog, each shown on its own.
        /// </summary>
        public static string LGC2 = "IP:";
        public static string LGC3 = "Farbe:";
        public static string LGC4 = "Port (Standard 5001):";
        public static string LGC5 = "Verfügbare COM Ports:";
        public static string LGC6 = "Zu verwendende COM Ports:";
        public static string LGC7 = "COM Port";
        public static string LGC8 = "Hole Liste verfügbarer COM Ports";
        public static string LGC9 = "Leser Gateway Aktiv";
        public static string LGC10 = "Zeile löschen";
        public static string LGC11 = "Alle Zeilen löschen";
        public static string LGC12 = "Bitte IP angeben!";
        public static string LGC13 = "Bitte Port angeben!";
        public static string LGC14 = "Bitte Bezeichnung angeben!";
        public static string LGC15 = "Bitte Farbe angeben!";
        public static string LGC16 = "Es existiert bereits ein Leser Gateway mit dieser Bezeichnung. Wählen Sie eine andere Bezeichnung!";
        public static string LGC17 = "Es existiert bereits ein Leser Gateway mit dieser IP. Editieren Sie den bereits vorhandenen Leser Gateway indem sie auf die Bezeichnung draufklicken. Ein Leser Gateway kann mehrere COM-Ports (Leser) haben.";
        public static string LGC18 = "Ein Leser Gateway MUSS mind. einen COM-Port haben.";
        /// <summary>
        /// Labels of the search dialog.
        /// </summary>
        public static string WS1 = "Suchen nach:";
        public static string WS2 = "Suchen in Feld:";
        /// <summary>
        /// Begins with a closing apostrophe. A caller that puts an opening apostrophe and the
        /// search term in front gets "'abc' nicht gefunden!" for the term abc.
        /// </summary>
        public static string WS3 = "' nicht gefunden!";
        public static string Senden = "Senden";
        //#### UC TP Daten ####
        public static string TPD_Header = "Transponder Daten";
        public static string TPD1 = "PC Zeit:";
        public static string TPD2 = "Aktueller Transponder:";
        public static string TPD3 = "Ablaufdatum";
        public static string TPD4 = "Ablaufdatum & Uhrzeit berücksichtigen";
        public static string TPD5 = "Transponder zulassen bis:";
        public static string TPD6 = "Heute";
        public static string TPD7 = "Morgen";
        public static string TPD8 = "Transp. Daten lesen";
        public static string TPD9 = "Transp. Daten schreiben";
        public static string TPD10 = "Fenster schließen";
        /// <summary>
        /// Error and hint texts for reading and writing transponder data. TPDE3 ends with a space
        /// so a device reply can follow it.
        /// </summary>
        public static string TPDE1 = "Lesen der Transponder Daten fehlgeschlagen!";
        public static string TPDE2 = "Bitte Transponder direkt auf Antenne legen und erneut versuchen.";
        public static string TPDE3 = "Antwort: ";
        public static string TPDE10 = "Wenn Ablaufdatum berücksichtigt werden soll muss auch ein Datum eingegeben werden.";
        public static string TPDE20 = "Achtung: Das Ablaufdatum ist kleiner als Aktuelles Datum";
        public static string TPDE30 = "Schreibvorgang nicht erfolgreich!";
        public static string TPDE31 = "Bitte erneut versuchen.";
        public static string TPDE99_1 = "Diese Funktion wird von diesem Transponder Typ nicht unterstützt.";
        public static string TPDE99_2 = "Dazu werden Original Ixvivel Transponder benötigt.";
        //#### UC Updates ####
        public static string UC1 = "Ihre Version:";
        public static string UC2 = "Aktuelle Version:";
        public static string UC3 = "Update durchführen...";
        public static string UC4 = "Versions Info ungültig.";
        public static string UC5 = "Kein Update notwendig.";
        //## Misc ##
        public static string Fehler = "Fehler";
        /// <summary>
        /// General captions for a from/to date selection. VB4 states the rule that the start must
        /// not be after the end.
        /// </summary>
        public static string VB1 = "Ereignisse Von - Bis";
        public static string VB2 = "Von:";
        public static string VB3 = "Bis:";
        public static string VB4 = "'Von' muss <= 'Bis' sein";
        public static string OK = "OK";
        public static string VEA = "Vorgang erfolgreich abgeschlossen";
        //#### UC NeuesZeitschema ####
        public static string ZST1 = "Neues Zeitschema: Typ";
        public static string NurZF = "Nur Zeitfenster";
        public static string DatumUndZF = "Datum und Zeitfenster";
        public static string ZST2 = "Nur Zeitfenster: Dies entspricht der bisherigen Art";
        public static string ZST3 = "unter LeserPlus Manager 1.x";
        public static string ZST4 = "Unterstützte Leser: Leser 4+, Leser 7, Leser 7.2, Leser J ZF";
        public static string ZST5 = "Datum und Zeitfenster: Diese Art wird nur von Datums Lesern";
        public static string ZST6 = "unterstützt.";
        public static string ZST7 = "Unterstützte Leser: Leser 7.2.D, Leser J DT";
        public static string Anlegen = "Anlegen";
        public static string ZSZ1 = "Zeitschema zuordnen";
        public static string ZeitschemaDP = "Zeitschema:";
        //#### Valtetor Lib ####
        public static string LG1 = "Speichere Transponder...";
        public static string LG2 = "Speichere Zeitschemas...";
        public static string LG3 = "Lade Transponder...";
        public static string LG4 = "Lade Zeitschemas...";
        public static string LG5 = "Verarbeite TP, Zeitschemas...";
        //## Lib ##
        public static string LGE1 = "Kein Leser angeschlossen (H)";
        public static string LGE2 = "Leser Art unbekannt";
        public static string LGE3 = "Timeout bei 'CH' Befehl";
        public static string LGE4 = "Timeout bei 'LCV' Befehl"; //Connecten
        public static string LGE5 = "Timeout bei 'CS' Befehl"; //Connecten
        public static string LGE6 = "Timeout bei 'LAP' Befehl";
        public static string LGE7 = "Timeout bei 'LAE' Befehl";
        public static string LGE8 = "Leser Kommunikations Timeout (CT)";
        public static string LGE9 = "Leser Kommunikations Timeout (CS)";
        public static string LGE10 = "Timeout bei 'LP0003' Befehl";
        public static string LGE11 = "Timeout bei 'LE' Befehl";
        public static string LGE12 = "Timeout bei 'LEP' Befehl";
        public static string LGE13 = "Timeout bei 'LS' Befehl";
        public static string LGE14 = "Timeout bei 'SS' Befehl";
        public static string LGE15 = "Fehler beim Setzen der SerienNr";
        public static string LGE16 = "Timeout bei 'SU' Befehl";
        public static string LGE17 = "Fehler beim Setzen der Uhrzeit";
        public static string LGE18 = "Timeout bei 'SP0000' Befehl";
        public static string LGE19 = "Fehler beim Setzen der Parameter";
        public static string LGE20 = "Timeout bei 'SP0001' Befehl";
        public static string LGE21 = "Timeout bei 'SM' Befehl";
        public static string LGE22 = "Fehler beim Setzen der Parameter (SM)";
        public static string LGE23 = "Timeout bei 'SSD' Befehl";
        public static string LGE24 = "Fehler beim Setzen der Parameter (SSD)";
        public static string LGE25 = "Timeout bei 'SAP' Befehl";
        public static string LGE26 = "Fehler beim Setzen der Parameter (SAP)";
        public static string LGE27 = "Timeout bei 'SAE' Befehl";
        public static string LGE28 = "Fehler beim Setzen der Parameter (SAE)";
        public static string LGE29 = "Timeout bei 'SOF' Befehl";
        public static string LGE30 = "Fehler beim Setzen der Parameter (SOF)";
        public static string LGE31 = "Timeout bei 'LP0000' Befehl";//LesenDerEvents
        public static string LGE32 = "Timeout bei 'LP0001' Befehl";//LesenDerEvents
        public static string LGE33 = "Timeout bei 'LM' Befehl";
        public static string LGE34 = "Timeout bei 'LSD' Befehl";
        public static string LGE35 = "Timeout bei 'LAP' Befehl";
        public static string LGE36 = "Timeout bei 'LAE' Befehl";
        public static string LGE37 = "Timeout bei 'LOF' Befehl";
        public static string LGE38 = "Timeout bei 'LDP' Befehl";
        public static string LGE39 = "Timeout bei 'SDP' Befehl";
        public static string LGE40 = "Fehler beim Setzen des DownloadPtr";
        public static string LGE41 = "Timeout bei 'ST' Befehl";
        public static string LGE42 = "Fehler beim Speichern einer Transponder Nr.";
        /// <summary>
        /// LGE43 and LGE44 name the operation in their own text, so their wording stays a fixed
        /// technical message.
        /// </summary>
        public static string LGE43 = "SaveTP_ZS: Keine passenden Zeitschema2 vorhanden";
        public static string LGE44 = "SaveTP_ZS: Kein passenden Zeitschema3 vorhanden";
        public static string LGE45 = "Timeout bei 'SZ' Befehl";
        public static string LGE46 = "Fehler beim Speichern eines Zeitschemas.";
        public static string LGE47 = "Timeout bei 'SAST' Befehl";
        public static string LGE48 = "Fehler beim Speichern 'Anz. Saved TP'.";
        public static string LGE49 = "Timeout bei 'LAST' Befehl";
        public static string LGE50 = "Timeout bei 'LT' Befehl";
        public static string LGE51 = "Timeout bei 'LZ' Befehl";
        public static string LGE52 = "Timeout bei 'CR' Befehl";
        public static string LGE53 = "Fehler beim Setzen des Relais.";
        public static string LGE54 = "Timeout bei 'LTM' Befehl";
        public static string LGE55 = "Timeout bei 'STM' Befehl";
        public static string LGE56 = "Fehler beim Setzen der Parameter (STM)";
        public static string LGE57 = "Timeout bei 'STPZS' Befehl";
        public static string LGE58 = "Fehler beim Setzen der Parameter (STPZS)";
        public static string LGE59 = "Timeout bei 'LTPZS' Befehl";
        //#### App MainWindow ####
        public static string LSNU = "Ihre Lizenz stimmt nicht überein mit den Daten für diesen PC. Bitte besorgen Sie sich eine neue gültige Lizenz.";
        /// <summary>
        /// ILGM and SHISDB end with a space and the LB_ texts begin with one. A message built as
        /// ILGM + 5 + LB_Leser therefore reads "Ihre Lizenz gestattet max. 5 Leser."
        /// </summary>
        public static string ILGM = "Ihre Lizenz gestattet max. ";
        public static string SHISDB = "Sie haben in den Stammdaten aber bereits ";
        public static string LB_LG = " Leser Gateways.";
        public static string LB_Leser = " Leser.";
        public static string LB_TP = " Transponder.";
        public static string LB_Pers = " Personen";
        public static string LB_ZS = " Zeitschemas.";
        /// <summary>
        /// Both end with ": " so a backup folder path can be appended directly.
        /// </summary>
        public static string FLSD = "Fehler beim Laden der Stammdaten. Manuelle Rücksicherung ggf. möglich durch Backup Dateien in: ";
        public static string FLEV = "Fehler beim Laden der Ereignisse. Manuelle Rücksicherung ggf. möglich durch Backup Dateien in: ";
        public static string Liz1 = "Die Demo ist abgelaufen.";
        /// <summary>
        /// Liz2 ends with a space and Liz8 begins with one. Liz2 + 12 + Liz8 reads "Es verbleiben
        /// 12 Tage bis zum Ablauf der Lizenz."
        /// </summary>
        public static string Liz2 = "Es verbleiben ";
        public static string Liz7 = "Ihre Lizenz ist abgelaufen. Bitte besorgen Sie sich eine neue Lizenz.";
        public static string Liz8 = " Tage bis zum Ablauf der Lizenz.";
        public static string Liz9 = "Bitte lizenzieren Sie die Software rechtzeitig erneut!";
        public static string Liz10 = "Dongle Lizenz: Fehler beim Ermitteln des Ablaufdatums.";
        /// <summary>
        /// Both end with ": " so the error detail from the key check can be appended.
        /// </summary>
        public static string Liz11 = "Dongle Lesefehler: ";
        public static string Liz12 = "Dongle nicht erkannt: ";
        public static string UACJ = "Es wurde eine unbehandelte Ausnahme ausgelöst. Bitte kontaktieren Sie die Valtetor GmbH zum Beheben des Fehlers.";
        public static string EBDF = "Erstellen des Backup Verzeichnisses fehlgeschlagen";
        /// <summary>
        /// MW1 to MW4 read as one confirmation message when shown in order.
        /// </summary>
        public static string MW1 = "Bitte warten Sie bis alle laufenden Operationen abgeschlossen sind!";
        public static string MW2 = "Bitte sichern sie ggf. zuerst den aktuellen Stand.";
        public static string MW3 = "Die Anwendung wird anschließend automatisch neugestartet.";
        public static string MW4 = "Fortfahren?";
        public static string MW5 = "Wiederherstellung";
        /// <summary>
        /// MW6 opens a parenthesis and MW7 closes it. MW6 + "2.1" + MW7 reads "Es ist eine neue
        /// Version (2.1) verfügbar. Um die Anwendung zu aktualisieren, ", and MW8 completes the
        /// sentence.
        /// </summary>
        public static string MW6 = "Es ist eine neue Version (";
        public static string MW7 = ") verfügbar. Um die Anwendung zu aktualisieren, ";
        public static string MW8 = "klicken Sie im Hauptmenü auf: Hilfe->Auf Update prüfen...";
        public static string MW9 = "Neue Version verfügbar";
        /// <summary>
        /// Prompt shown when the key is missing, with one explanation per button.
        /// </summary>
        public static string MW10 = "Bitte Dongle wieder einstecken!";
        public static string MW11 = "OK: Die Präsenz des Dongles wird erneut gerüft.";
        public static string MW12 = "Abbrechen: Die Applikation wird sofort beendet. Änderungen werden gespeichert.";

        //Language Things
        public static Dictionary<string, string> Defaults = new Dictionary<string, string>();
        /// <summary>
        /// Private, so GetFields and GetField called without binding flags never return it. It
        /// cannot appear in Defaults, and SetValue cannot overwrite it.
        /// </summary>
        static Type TypeOfThisClass = typeof(LangStr);
        /// <summary>
        /// Starts with exactly one entry, "Default". It is a list, not a string, so the static
        /// constructor leaves it out of Defaults.
        /// </summary>
        public static List<string> AvailLang = new List<string> { "Default"};

        /// <summary>
        /// Because the class declares a static constructor, C# runs it once, right before the first
        /// access to any static member, including the first GetValue or SetValue call. The static
        /// field initializers run first, so Defaults already exists and every text field still
        /// holds its declared value when it is read here.
        /// </summary>
        static LangStr()
        {
            // Without binding flags, only public fields are returned. Defaults and AvailLang are
            // in the array and TypeOfThisClass is not; reflection promises no particular order for
            // its entries.
            FieldInfo[] a = TypeOfThisClass.GetFields();
            Type StringType = typeof(string);
            for (int x = 0; x < a.Count() - 1; x++)
            {
                // An exact type comparison against string, which keeps text fields and drops
                // Defaults (a dictionary) and AvailLang (a list).
                if (a[x].FieldType == StringType)
                {
                    // Field names are unique within one class, so Add never meets a duplicate key.
                    // GetValue(null) reads the static field's current value, which here is still
                    // the declared text, for example the key "Ja" with the text "Ja".
                    Defaults.Add(a[x].Name, (string)a[x].GetValue(null));
                }
            }
        }

        /// <summary>
        /// Looks the field up by exact, case-sensitive name on every call and returns its current
        /// value, so changes made by SetValue or by direct assignment show up at once. Example:
        /// GetValue("OK") gives "OK"; after SetValue("OK", "Fine") it gives "Fine", while
        /// Defaults["OK"] still holds "OK".
        /// </summary>
        public static string GetValue(string pLangID)
        {
            // Only public fields can be found. A name that matches none, such as the private
            // TypeOfThisClass or the wrongly cased "ok", yields null.
            FieldInfo fld = TypeOfThisClass.GetField(pLangID);
            if (fld != null)
            {
                // ToString also turns a non-string field into text, so asking for "Defaults"
                // returns the dictionary's type name rather than a UI text. If a field has been
                // set to null, this call throws NullReferenceException.
                return fld.GetValue(null).ToString();
            }
            else
            {
                // An unknown key gives an empty string instead of an exception, so a caller cannot
                // tell a missing key from a text that was set to empty.
                return string.Empty;
            }
        }

        
        /// <summary>
        /// Overwrites the named field for the rest of the process. Defaults is left untouched, so
        /// the original text can still be read from it.
        /// </summary>
        public static void SetValue(string pLangID, string pValue)
        {
            // Uses the same case-sensitive, public-only lookup as GetValue, so the same names are
            // reachable through both methods.
            FieldInfo fld = TypeOfThisClass.GetField(pLangID);
            // An unknown name is ignored without any signal, so a misspelt key in a set of
            // replacement texts leaves the built-in German text in place.
            if (fld != null)
            {
                // Sets the static field with a null target. A string value for Defaults or
                // AvailLang makes FieldInfo.SetValue throw ArgumentException, because a string
                // cannot be stored in those field types. Null is accepted for any public field and
                // later makes GetValue throw for that key.
                fld.SetValue(null, pValue);
            }
        }
    }
}
