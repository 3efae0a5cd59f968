/*
 * Records every Unity log message into an HTML page under the persistent data folder. Awake makes
 * the Logger folder, opens a file named after the current time and writes the page head with the
 * filter buttons. OnEnable then hooks the threaded log event, and each message becomes one LogInfo
 * block written on its own. OnDisable unhooks the event and closes the page body. Awake must run
 * before any message arrives, because the callback writes through the stream it opens, and Unity
 * calls Awake before OnEnable.
 */
using System;
using System.IO;
using UnityEngine;

namespace AssemblyCSharp
{
    public class LoggerHandler : MonoBehaviour
    {
        // Save Logs
        FileStream m_FileStream;
        StreamWriter m_StreamWriter;
        readonly object m_Lock = new object();

        void Awake()
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/Logger");

            // The name has the form ddMMyyyy_hhmmss.html, and hh is the 12-hour clock field.
            string path = Application.persistentDataPath + "/Logger/" + String.Format("{0:ddMMyyyy}_{0:hhmmss}.html", DateTime.Now);

            m_FileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            m_StreamWriter = new StreamWriter(m_FileStream);

            m_StreamWriter.Write(WriteHeader(String.Format("{0:dd}/{0:MM}/{0:yyyy} {0:hh}:{0:mm}:{0:ss}", DateTime.Now)));
            // Flushing straight after the header puts it on disk even if the app stops before
            // OnDisable runs.
            m_StreamWriter.Flush();
        }
        // Primera parte del documento html, Head y el inicio del body con los botones.
        private string WriteHeader(string title)
        {
            // The title fills both the browser title and the h1. The last div is left open, and
            // OnDisable closes it together with the body.
            return "<!DOCTYPE html>\n<html lang=\"es\">\n" +
                    "\t<head>\n\t\t" +
                    "<meta charset=\"utf-8\">\n\t\t" +
                    "<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\">\n\t\t" +
                    "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">\n\t\t" +
                    "<title>" + title + "</title>\n\t\t" +
                    "<link href=\"css/logger.css\" rel=\"stylesheet\">\n\t\t" +
                    "<script src=\"https://ajax.googleapis.com/ajax/libs/jquery/3.1.1/jquery.min.js\"></script>\n\t\t" +
                    "<script src=\"js/logger.js\"></script>\n\t" +
                    "</head>\n\t" +
                    "<body>\n" +
                    "\t<div style=\"padding:10px 0 20px 0\">\n" +
                    "\t\t<div class=\"Button Log\" onclick=\"HideClass('.Log')\">Logs</div>\n" +
                    "\t\t<div class=\"Button Warning\" onclick=\"HideClass('.Warning')\">Warnings</div>\n" +
                    "\t\t<div class=\"Button Error\" onclick=\"HideClass('.Error')\">Errors</div>\n" +
                    "\t\t<div class=\"Button Exception\" onclick=\"HideClass('.Exception')\">Exceptions</div>\n" +
                    "\t\t<div class=\"Button Assert\" onclick=\"HideClass('.Assert')\">Asserts</div>\n" +
                    "\t</div>\n" +
                    "\t<h1 class=\"date\">" + title + "</h1>\n" +
                    "\t<div>\n";
        }

        void OnEnable()
        {
            // Removing the handler before adding it keeps a second OnEnable from registering it
            // twice, which would write each message twice.
            Application.logMessageReceivedThreaded -= HandleLogCallback;
            Application.logMessageReceivedThreaded += HandleLogCallback;
        }

        void OnDisable()
        {
            Application.logMessageReceivedThreaded -= HandleLogCallback;
            // Cerramos el body.
            lock (m_Lock)
            {
                m_StreamWriter.WriteLine("</div></body>");
                m_StreamWriter.Flush();
            }
        }

        void OnDestroy()
        {
            lock (m_Lock)
            {
                m_StreamWriter.Close();
            }
        }

        /// <summary>
        /// This runs on whichever thread logged the message. Every call writes a fresh block whose
        /// counter is 1, and equal messages are not merged here.
        /// </summary>
        void HandleLogCallback(string condition, string stackTrace, LogType type)
        {
            LogInfo info = new LogInfo(type, condition, stackTrace);
            lock (m_Lock)
            {
                m_StreamWriter.WriteLine(info.ToString());
                // Flushing after each entry keeps the file current if the process ends suddenly.
                m_StreamWriter.Flush();
            }
        }
    }
}
