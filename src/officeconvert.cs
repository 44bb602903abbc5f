/*
 * Drives Word through late-bound COM, calling members by reflection on the object created from the
 * Word.Application ProgID. Both methods follow the same sequence: start the application, read its
 * Version and Path, hide it, open the document, act on it, close it without saving, then Quit. The
 * document work runs only when the version string is not "12.0" or the install path contains
 * "WPS". Otherwise they skip straight to Quit and report failure as -1 or false. Every exception
 * is swallowed and turned into those failure values.
 */
using System;
using System.Drawing.Printing;
using System.IO;

class OfficeUtils
{
    /// <summary>
    /// Gets the page count from ComputeStatistics on the opened document. Returns -1 if automation
    /// is unavailable, if the version gate skips the work, or if any step throws.
    /// </summary>
    public static int GetWordFilePageCount(string filePath)
    {
        int iPageCount = -1;
        try
        {
            object WApp = Activator.CreateInstance(Type.GetTypeFromProgID("Word.Application"));
            string version = (string)WApp.GetType().InvokeMember("Version", System.Reflection.BindingFlags.GetProperty, null, WApp, null);
            string appPath = (string)WApp.GetType().InvokeMember("Path", System.Reflection.BindingFlags.GetProperty, null, WApp, null);
            bool isWPS = appPath.Contains("WPS");           // 只能通过路径判断office还是WPS
            if (version != "12.0" || isWPS)
            {
                WApp.GetType().InvokeMember("Visible", System.Reflection.BindingFlags.SetProperty, null, WApp, new object[] { false });
                object appDocuments = WApp.GetType().InvokeMember("Documents", System.Reflection.BindingFlags.GetProperty, null, WApp, null);
                try
                {
                    object doc = appDocuments.GetType().InvokeMember("Open", System.Reflection.BindingFlags.InvokeMethod, null, appDocuments, new object[]
                    {
                        filePath, false, false, false
                    });

                    iPageCount = (int)doc.GetType().InvokeMember("ComputeStatistics", System.Reflection.BindingFlags.InvokeMethod, null, doc, new object[] { 2 /* wdStatisticPages */ });
                    doc.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, doc, new object[] { false });
                }
                catch (System.Exception ex)
                {

                }
            }

            // Quit runs whether or not the version gate let the document work run.
            WApp.GetType().InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, null, WApp, null);
        }
        catch (System.Exception ex)
        {

        }

        return iPageCount;
    }

    /// <summary>
    /// Saves szSrcPath as PDF at szDstPath. Returns true only after both SaveAs and Close have
    /// returned, and SimpleCajConvert uses that result to decide whether to fall back to Spire's
    /// Word reader.
    /// </summary>
    public static bool Word2Pdf(string szSrcPath, string szDstPath)
    {
        bool bSuccess = false;
        try
        {
            object WApp = Activator.CreateInstance(Type.GetTypeFromProgID("Word.Application"));
            string version = (string)WApp.GetType().InvokeMember("Version", System.Reflection.BindingFlags.GetProperty, null, WApp, null);
            string appPath = (string)WApp.GetType().InvokeMember("Path", System.Reflection.BindingFlags.GetProperty, null, WApp, null);
            bool isWPS = appPath.Contains("WPS");           // 只能通过路径判断office还是WPS
            if (version != "12.0" || isWPS)
            {
                WApp.GetType().InvokeMember("Visible", System.Reflection.BindingFlags.SetProperty, null, WApp, new object[] { false });
                object appDocuments = WApp.GetType().InvokeMember("Documents", System.Reflection.BindingFlags.GetProperty, null, WApp, null);
                try
                {
                    object doc = appDocuments.GetType().InvokeMember("Open", System.Reflection.BindingFlags.InvokeMethod, null, appDocuments, new object[]
                    {
                        szSrcPath, false, false, false
                    });
                    doc.GetType().InvokeMember("SaveAs", System.Reflection.BindingFlags.InvokeMethod, null, doc, new object[] { szDstPath, 17/*PDF格式*/ });
                    doc.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, doc, new object[] { false });
                    bSuccess = true;
                }
                catch (System.Exception ex)
                {

                }
            }

            // As in GetWordFilePageCount, Quit is reached even when the gate skipped the
            // conversion.
            WApp.GetType().InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, null, WApp, null);
        }
        catch (System.Exception ex)
        {

        }

        return bSuccess;
    }
}
