/*
 * Tests ContainerSection, which takes an X and a Y scale, a group structure naming each group's
 * items, an output structure listing groups, and digitizer points. XMLStructCompute writes each
 * listed group back with a Quantity. Open items add up segment lengths and the closed item R1
 * gives its area. W1 is 5 + 6 = 11 and W2 is 2, so Walls is 13; R1 is a 4 by 3 rectangle, so Floor
 * is 12, not its perimeter of 14.
 */
using EstimaDLL;
using Xunit;

namespace Tests.EstimaDLL
{
    public class ContainerSectionTests
    {
        const string Groups = "<GroupStructure><Group Name='Walls'><Item Name='W1'/><Item Name='W2'/></Group><Group Name='Floor'><Item Name='R1'/></Group></GroupStructure>";
        const string Struct = "<XMLStruct><Group Name='Walls'/><Group Name='Floor'/></XMLStruct>";
        const string Points = "<DigitizerData>" +
            "<Item Name='W1' Closed='false'><Point X='0' Y='0'/><Point X='3' Y='4'/><Point X='3' Y='10'/></Item>" +
            "<Item Name='W2' Closed='false'><Point X='0' Y='0'/><Point X='0' Y='2'/></Item>" +
            "<Item Name='R1' Closed='true'><Point X='0' Y='0'/><Point X='4' Y='0'/><Point X='4' Y='3'/><Point X='0' Y='3'/></Item>" +
            "</DigitizerData>";

        [Fact]
        public void FillsEachGroupWithLengthsOfRunsAndAreasOfShapes()
        {
            string result = new ContainerSection(1, 1, Groups, Struct, Points).XMLStructCompute();
            Assert.Equal("<XMLStruct><Group Name=\"Walls\" Quantity=\"13\" /><Group Name=\"Floor\" Quantity=\"12\" /></XMLStruct>", result);
        }

        [Fact]
        public void ScalesEachAxisApart()
        {
            // Scaling X by 2 and Y by 0.5 leaves R1's area at 8 × 1.5 = 12 but turns W1's first
            // segment into a longer diagonal.
            string result = new ContainerSection(2, 0.5, Groups, Struct, Points).XMLStructCompute();
            // W1: (6,2) then (0,3) -> sqrt(40)+3; W2: 1; R1: 8 x 1.5 = 12
            Assert.Contains("Quantity=\"" + (System.Math.Sqrt(40) + 4).ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "\"", result);
            Assert.Contains("Name=\"Floor\" Quantity=\"12\"", result);
        }

        [Fact]
        public void NoResultGivesEmptyString()
        {
            // An empty string comes back when the only item has a single point, when every output
            // group is unknown, or when there is no group structure.
            Assert.Equal("", new ContainerSection(1, 1, Groups, Struct, "<DigitizerData><Item Name='W1'><Point X='1' Y='1'/></Item></DigitizerData>").XMLStructCompute());
            Assert.Equal("", new ContainerSection(1, 1, Groups, "<XMLStruct><Group Name='Roof'/></XMLStruct>", Points).XMLStructCompute());
            Assert.Equal("", new ContainerSection(1, 1, "", Struct, Points).XMLStructCompute());
        }
    }
}
