/*
 * Computes the XML structure that the host gets back from XMLStructCompute.
 * Reads:
 *   vFolDigitizerData  <DigitizerData><Item Name=".." Closed="true|false"><Point X=".." Y=".."/>..</Item>..</DigitizerData>
 *                      the points taken off a page, in page units;
 *   vGroupStructure    <GroupStructure><Group Name=".."><Item Name=".."/>..</Group>..</GroupStructure>
 *                      which taken-off items belong to which group;
 *   vXMLStruct         any document whose <Group Name=".."/> elements are to be filled.
 * Writes vXMLStruct back with a Quantity attribute on each <Group> it could compute: the sum over the
 * group's items of the length of an open run of points, or the area of a closed shape, in real units
 * (page units times vScaleX on X and vScaleY on Y). Returns "" when no group gets a quantity.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace EstimaDLL
{
    class ContainerSection
    {
        double _ScaleX;
        double _ScaleY;
        String _GroupStructure;
        String _XMLStruct;
        String _FolDigitizerData;
        public ContainerSection(double vScaleX, double vScaleY, String vGroupStructure, String vXMLStruct, String vFolDigitizerData)
        {
            _ScaleX = vScaleX;
            _ScaleY = vScaleY;
            _GroupStructure = vGroupStructure;
            _XMLStruct = vXMLStruct;
            _FolDigitizerData = vFolDigitizerData;
        }
        public String XMLStructCompute()
        {
            if (String.IsNullOrEmpty(_GroupStructure) || String.IsNullOrEmpty(_XMLStruct) || String.IsNullOrEmpty(_FolDigitizerData)) return "";
            Dictionary<String, double> vItemQuantities = new Dictionary<String, double>();
            XmlDocument vDigitizerData = new XmlDocument();
            vDigitizerData.LoadXml(_FolDigitizerData);
            foreach (XmlElement vItem in vDigitizerData.GetElementsByTagName("Item"))
            {
                List<double[]> vPoints = new List<double[]>();
                foreach (XmlElement vPoint in vItem.GetElementsByTagName("Point"))
                {
                    vPoints.Add(new double[] { ReadDouble(vPoint, "X") * _ScaleX, ReadDouble(vPoint, "Y") * _ScaleY });
                };
                if (vPoints.Count < 2) continue;
                bool vClosed = vItem.GetAttribute("Closed") == "true";
                vItemQuantities[vItem.GetAttribute("Name")] = vClosed ? Area(vPoints) : Length(vPoints);
            };
            Dictionary<String, double> vGroupQuantities = new Dictionary<String, double>();
            XmlDocument vGroupStructure = new XmlDocument();
            vGroupStructure.LoadXml(_GroupStructure);
            foreach (XmlElement vGroup in vGroupStructure.GetElementsByTagName("Group"))
            {
                foreach (XmlElement vItem in vGroup.GetElementsByTagName("Item"))
                {
                    double vQuantity;
                    if (!vItemQuantities.TryGetValue(vItem.GetAttribute("Name"), out vQuantity)) continue;
                    double vSum;
                    vGroupQuantities.TryGetValue(vGroup.GetAttribute("Name"), out vSum);
                    vGroupQuantities[vGroup.GetAttribute("Name")] = vSum + vQuantity;
                };
            };
            XmlDocument vXMLStruct = new XmlDocument();
            vXMLStruct.LoadXml(_XMLStruct);
            int vFilled = 0;
            foreach (XmlElement vGroup in vXMLStruct.GetElementsByTagName("Group"))
            {
                double vQuantity;
                if (!vGroupQuantities.TryGetValue(vGroup.GetAttribute("Name"), out vQuantity)) continue;
                vGroup.SetAttribute("Quantity", vQuantity.ToString("R", CultureInfo.InvariantCulture));
                vFilled++;
            };
            return vFilled == 0 ? "" : vXMLStruct.OuterXml;
        }
        static double ReadDouble(XmlElement vElement, String vName)
        {
            return double.Parse(vElement.GetAttribute(vName), CultureInfo.InvariantCulture);
        }
        static double Length(List<double[]> vPoints)
        {
            double vLength = 0;
            for (int i = 1; i < vPoints.Count; i++)
            {
                double vDX = vPoints[i][0] - vPoints[i - 1][0];
                double vDY = vPoints[i][1] - vPoints[i - 1][1];
                vLength += Math.Sqrt(vDX * vDX + vDY * vDY);
            };
            return vLength;
        }
        static double Area(List<double[]> vPoints)
        {
            double vTwiceArea = 0;
            for (int i = 0; i < vPoints.Count; i++)
            {
                double[] vA = vPoints[i];
                double[] vB = vPoints[(i + 1) % vPoints.Count];
                vTwiceArea += vA[0] * vB[1] - vB[0] * vA[1];
            };
            return Math.Abs(vTwiceArea) / 2;
        }
    }
}
