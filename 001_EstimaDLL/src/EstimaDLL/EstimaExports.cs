/*
 * Exposes one unmanaged entry point that passes scale factors and three XML strings to
 * ContainerSection and returns the XML it computes. The nested DLLMain runs once during static
 * initialization and sets the shared _IsValid flag only if a PlanSwift process has a product
 * version in the supported range. Without that flag XMLStructCompute returns an empty string. An
 * empty result or an exception goes to ReportError, which shows the inputs and saves them to the
 * desktop.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace EstimaDLL
{
    static class EstimaExports
    {
         /// <summary>
         /// Only the DLLMain static constructor sets this; the initializer must stay above
         /// _DLLMain, or it would run after that constructor and reset the flag to false.
         /// </summary>
         static bool _IsValid = false;
        internal class DLLMain
        {
            static DLLMain()
            {
                Process vCurrentProccess = Process.GetCurrentProcess();
                // When another process hosts the DLL, the version is read from the first running
                // process under either PlanSwift name instead.
                if (vCurrentProccess.ProcessName != "PlanSwift" && vCurrentProccess.ProcessName != "PLANSW~1")
                {
                    Process[] vProcss = Process.GetProcessesByName("PlanSwift");
                    if (vProcss.Length == 0) vProcss = Process.GetProcessesByName("PLANSW~1");
                    if (vProcss.Length == 0)
                    {
                        MessageBox.Show("PlanSwift is not running", "Estima DLL", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    };
                    vCurrentProccess = vProcss[0];
                };
                ProcessModule vModule_Main = vCurrentProccess.MainModule;
                System.Diagnostics.FileVersionInfo vProductInfo = vModule_Main.FileVersionInfo;
                System.Version vCurrentVersion = new Version(vProductInfo.ProductVersion);
                if(vCurrentVersion.CompareTo(_MinimumVersion)<0)
                {
                    MessageBox.Show("Version " + vCurrentVersion.ToString() + " of PlanSwift is not supported", "Estima DLL", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                else if (vCurrentVersion.CompareTo(_MaximumVersion) >= 0)
                {
                    MessageBox.Show("Version " + vCurrentVersion.ToString() + " of PlanSwift is not supported", "Estima DLL", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                };
                _IsValid = true;
            }
        }
        /// <summary>
        /// Published to unmanaged callers as XMLStructCompute with the stdcall convention.
        /// </summary>
        [RGiesecke.DllExport.DllExport("XMLStructCompute", System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static String XMLStructCompute(double vScaleX, double vScaleY, String vGroupStructure, String vXMLStruct, String vFolDigitizerData)
        {
            String vResultXMLStruct = "";
            if(_IsValid)
            {
                try
                {
                    ContainerSection vContainerSection = new ContainerSection(vScaleX, vScaleY, vGroupStructure, vXMLStruct, vFolDigitizerData);
                    vResultXMLStruct = vContainerSection.XMLStructCompute();
                    // An empty string from the computation counts as a failure and is reported,
                    // but it is still returned.
                    if (vResultXMLStruct == "")
                    {
                        ReportError(vScaleX, vScaleY, vGroupStructure, vXMLStruct, vFolDigitizerData);
                    };
                }
                catch(Exception vException)
                {
                    ReportError(vScaleX, vScaleY, vGroupStructure, vXMLStruct, vFolDigitizerData, vException.Message);
                }
            };
            return vResultXMLStruct;
        }
        /// <summary>
        /// Shows the message and each argument in six modal boxes, one after another, then
        /// overwrites three desktop files with the XML inputs; each write has its own empty catch
        /// so one failed write does not stop the rest.
        /// </summary>
        private static void ReportError(double vScaleX, double vScaleY, String vGroupStructure, String vXMLStruct, String vFolDigitizerData, String vMessage = "")
        {
            MessageBox.Show("Exception.Message='" + vMessage + "'");
            MessageBox.Show("vScaleX=" + vScaleX.ToString());
            MessageBox.Show("vScaleY=" + vScaleY.ToString());
            MessageBox.Show("vGroupStructure='" + vGroupStructure + "'");
            MessageBox.Show("vXMLStruct='" + vXMLStruct + "'");
            MessageBox.Show("vFolDigitizerData='" + vFolDigitizerData + "'");
            String vFolDesktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            try
            {
                File.WriteAllText(Path.Combine(vFolDesktop, "GroupStructure.xml"), vGroupStructure);
            }
            catch
            {
            };
            try
            {
                File.WriteAllText(Path.Combine(vFolDesktop, "XMLStruct.xml"), vXMLStruct);
            }
            catch
            {
            };
            try
            {
                File.WriteAllText(Path.Combine(vFolDesktop, "FolDigitizerData.xml"), vFolDigitizerData);
            }
            catch
            {
            };
        }
        static System.Version _MinimumVersion = new Version("9.3.14.4");
        static System.Version _MaximumVersion = new Version("9.4.0.0");
        /// <summary>
        /// Creating DLLMain here triggers its static constructor during this class's static setup;
        /// it sits after the version fields so they are set before the constructor compares against
        /// them.
        /// </summary>
        static DLLMain _DLLMain = new DLLMain();
    }
}
