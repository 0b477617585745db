/*
 * Checks ObjectSerializer: a Screen with public fields survives a trip through XML text, null
 * turns into an empty string, and empty or broken XML reads back as null instead of throwing.
 */
using ElteFen.Helpers;
using Xunit;

namespace ElteFen.Tests
{
    public class ObjectSerializerTests
    {
        public class Screen
        {
            public string Name;
            public int Width;
        }

        [Fact]
        public void RoundTripsAndFallsBackToDefaults()
        {
            string xml = ObjectSerializer.ObjToXmlStr(new Screen { Name = "LED01", Width = 128 });
            Assert.Equal('<', xml[0]);
            var back = ObjectSerializer.XmlStrToObj<Screen>(xml);
            Assert.Equal(new object[] { "LED01", 128 }, new object[] { back.Name, back.Width });
            Assert.Equal("", ObjectSerializer.ObjToXmlStr(null));
            Assert.Null(ObjectSerializer.XmlStrToObj<Screen>(""));
            // A document that is cut off tests the failure path, not just empty input.
            Assert.Null(ObjectSerializer.XmlStrToObj<Screen>("<Screen><Name>"));
        }
    }
}
