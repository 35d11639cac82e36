/*
 * Defines the attribute that tags a single method with the export name and calling convention it
 * is exposed under to unmanaged callers.
 */
using System;
using System.Runtime.InteropServices;

namespace RGiesecke.DllExport
{
    [AttributeUsage( AttributeTargets.Method, AllowMultiple = false )]
    class DllExportAttribute : Attribute
    {
        /// <summary>
        /// Leaves ExportName null and CallingConvention at its default enum value.
        /// </summary>
        public DllExportAttribute()
        {
        }
        /// <summary>
        /// Uses StdCall when only a name is given.
        /// </summary>
        public DllExportAttribute( string exportName ) : this( exportName, CallingConvention.StdCall )
        {
        }
        public DllExportAttribute( string exportName, CallingConvention callingConvention )
        {
            this.ExportName = exportName;
            this.CallingConvention = callingConvention;
        }

        CallingConvention _callingConvention;
        public CallingConvention CallingConvention
        {
            get { return this._callingConvention; }
            set { this._callingConvention = value; }
        }

        string _exportName;
        public string ExportName
        {
            get { return this._exportName; }
            set { this._exportName = value; }
        }
    }
}
