/*
 * Holds application-wide static state: options, loaded data sets, licence, a shared random
 * generator, a live events table, the background-job counter and UI flags.
 */
using System;
using System.Windows;
using CodaBib;

namespace LeserPlusManager
{
    public static class AppGlobals // globale Variable
    {
        public static cOptions Options;

        public static dsStammdaten Stammdaten;
        public static dsProt Prot;
        public static Licence Licence;
        public static Random Rnd = new Random();

        /// <summary>
        /// A separate empty table, not the events table inside Prot.
        /// </summary>
        public static dsProt.tblEventsDataTable LiveEvents_DT = new dsProt.tblEventsDataTable();

        /// <summary>
        /// Starts as null; any type can be stored.
        /// </summary>
        public static object TPToSelect = null; // var Typ entfällt um Abhängigkeiten zur Datenbank zu vermeiden

        public static cBGJobRuns BGJobRuns = new cBGJobRuns();

        public static bool NameBemerkungChanging = false;
        public static bool AppIsClosing = false;

        public static short DongleNr;
    }
}
