/*
 * Holds raw pointers to native connection and command objects behind managed wrapper classes, and
 * each pointer starts as null. The connection wrappers count as connected only when the pointer is
 * set and the native object reports itself open. The command wrapper opens nothing itself; it
 * borrows the pointer owned by a connection wrapper.
 */
using System;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Diagnostics.Tracing;
using System.Timers;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Microsoft.Win32;
using Thread = System.Threading.Thread;
using GC = System.GC;
using System.Windows;

#pragma warning disable 1591

namespace AceMgdUtils
{
    public class AcePmOleDbWrap
    {
        private unsafe AceOleDbConnection* m_pconn;

        unsafe public AcePmOleDbWrap() {
        m_pconn = null;
        }

        public unsafe bool IsConnected()
        {
            return m_pconn != null && m_pconn->isOpened();
        }

        public unsafe bool Close()
        {
            // The steps run in order: close, then dispose, then null the field. IsConnected then
            // turns false, and a second Close does nothing but still returns true.
            if (m_pconn != null)
            {
                m_pconn->close();
                AceOleDbConnection.dispose(m_pconn);
                m_pconn = null;
            }
            return true;

        }


    }

    public class AceOleDbConnectionWrap
    {
        private unsafe AceOleDbConnection* m_pconn;

        unsafe public AceOleDbConnectionWrap() {
        m_pconn = null;
        }

        public unsafe bool IsConnected()
        {
            return m_pconn != null && m_pconn->isOpened();
        }

        public unsafe bool Close()
        {
            if (m_pconn != null)
            {
                m_pconn->close();
                AceOleDbConnection.dispose(m_pconn);
                m_pconn = null;
            }
            return true;

        }

        /// <summary>
        /// The pointer stays owned by this wrapper, and its Close disposes the same native object.
        /// </summary>
        public unsafe AceOleDbConnection* GetConnection()
        {
            return m_pconn;
        }
    }

    public class AceOleDbCommandWrap
    {
        private unsafe AceOleDbConnection* m_pconn;
        private unsafe AceOleDbCommand* m_cmd;

        unsafe public AceOleDbCommandWrap() {
        m_pconn = null;
        m_cmd = null;
        }
        /// <summary>
        /// The pointer is stored even when false is returned, which happens when the source holds
        /// none or is not open.
        /// </summary>
        public unsafe bool SetConnection(AceOleDbConnectionWrap conn)
        {
            m_pconn = conn.GetConnection();
            if (m_pconn == null || !m_pconn->isOpened())
                return false;
            return true;
        }
    }

}
