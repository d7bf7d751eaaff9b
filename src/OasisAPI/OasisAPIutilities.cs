using System;
using GeoEngine.Core.GXNet;

namespace OasisAPI
{
    /// <summary>
    /// Channel and database helpers shared by the HVProfilerPro tools.
    /// </summary>
    public static class OasisAPIutilities
    {
        /// <summary>
        /// Finds the channel (creating it when missing, with the display format when not -1: 2 time, 3 date), locks it
        /// and reads the line's data into the VV. Returns the channel symbol, -1 on failure.
        /// </summary>
        public static int ReadChannelVV(CDB hDB, string sChanName, int iType, int lineSymb, CVV hVV, int iFormat)
        {
            int iChan = -1;
            try
            {
                // On success the channel is returned still locked read-write, and unlocking it is
                // left to the caller.
                iChan = FindOrCreateChannel(hDB, sChanName, iType, 1, iFormat);
                hDB.GetChanVV(lineSymb, iChan, hVV);
                return iChan;
            }
            catch (Exception)
            {
                // iChan is -1 only if FindOrCreateChannel threw, so a channel is unlocked only
                // once it has been found or created. The error state is cleared so later GX calls
                // are not affected by this failure.
                if (iChan != -1) hDB.UnLockSymb(iChan);
                CSYS.iClearErrAP();
                return -1;
            }
        }

        /// <summary>
        /// As ReadChannelVV for an array channel of iWidth columns; creates the VA when null and hands back the channel's width.
        /// </summary>
        public static int ReadChannelVA(CDB hDB, string sChanName, int iType, int lineSymb, ref CVA hVA, ref int iWidth, int iFormat)
        {
            int iChan = -1;
            try
            {
                iChan = FindOrCreateChannel(hDB, sChanName, iType, iWidth, iFormat);
                // The width comes from the channel, so an existing channel's width overrides the
                // width the caller passed in.
                iWidth = hDB.iGetColVA(iChan);
                // A VA passed in is reused at its own width, and only a null one is created at the
                // channel width.
                if (hVA == null) hVA = CVA.CreateExt(iType, 0, iWidth);
                hDB.GetChanVA(lineSymb, iChan, hVA);
                return iChan;
            }
            catch (Exception)
            {
                if (iChan != -1) hDB.UnLockSymb(iChan);
                CSYS.iClearErrAP();
                return -1;
            }
        }

        public static void SaveChannelVV(CDB hDB, int lineSymb, int iChan, CVV hVV)
        {
            hDB.PutChanVV(lineSymb, iChan, hVV);
        }

        public static void SaveChannelVA(CDB hDB, int lineSymb, int iChan, CVA hVA)
        {
            hDB.PutChanVA(lineSymb, iChan, hVA);
        }

        public static void DisposeVV(ref CVV hVV)
        {
            if (hVV != null) hVV.Dispose();
            hVV = null;
        }

        public static void DisposeVA(ref CVA hVA)
        {
            if (hVA != null) hVA.Dispose();
            hVA = null;
        }

        /// <summary>
        /// Finds and locks a channel, creating it when missing; hands back its type. Returns the channel symbol, -1 on failure.
        /// </summary>
        public static int FindAndLockChannel(CDB hDB, string sChanName, int iType, ref int iChanType, int iFormat)
        {
            int iChan = -1;
            try
            {
                iChan = FindOrCreateChannel(hDB, sChanName, iType, 1, iFormat);
                iChanType = hDB.iGetChanType(iChan);
                return iChan;
            }
            catch (Exception)
            {
                if (iChan != -1) hDB.UnLockSymb(iChan);
                CSYS.iClearErrAP();
                return -1;
            }
        }

        /// <summary>
        /// Makes a new empty database file.
        /// </summary>
        public static void CreateDatabaseDirectly(string sDatabase)
        {
            CDB.Create(sDatabase, "SUPER", "");
        }

        /// <summary>
        /// The first record in 0..iLast with the same station, date and time (to within half a second), else -1.
        /// </summary>
        public static int MatchStationDateTime(int iLast, CVV hVVStation, CVV hVVDate, CVV hVVTime, double dStation, double dDate, double dTime)
        {
            // The search stops at iLast or at the end of the station VV, whichever comes first.
            for (int iRecord = 0; iRecord <= iLast && iRecord < hVVStation.iLength(); iRecord++)
            {
                // The station must match exactly. The time is in hours, scaled to seconds: 12.0001
                // h against 12.0 h is 0.36 s apart and still matches.
                if (hVVStation.rGetReal(iRecord) == dStation && Math.Abs(hVVDate.rGetReal(iRecord) - dDate) < 1e-9 && Math.Abs(hVVTime.rGetReal(iRecord) - dTime) * 3600d < 0.5)
                    return iRecord;
            }
            return -1;
        }

        private static int FindOrCreateChannel(CDB hDB, string sChanName, int iType, int iWidth, int iFormat)
        {
            int iChan = hDB.FindChan(sChanName);
            if (iChan == Constant.NULLSYMB)
            {
                // The width is at least 1. The display format is set only on a new channel, so an
                // existing channel keeps its own format.
                iChan = hDB.CreateSymbEx(sChanName, Constant.DB_SYMB_CHAN, 0, iType, Math.Max(iWidth, 1));
                if (iFormat != -1) hDB.SetChanFormat(iChan, iFormat);
            }
            // Locking waits indefinitely (-1).
            hDB.LockSymb(iChan, ESYMBTABLELOCK.DB_LOCK_READWRITE, -1);
            return iChan;
        }
    }
}
