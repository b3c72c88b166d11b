using System;
using TALTANOR.iAT.ToolsLib;
using Xunit;

namespace TALTANOR.iAT.Client.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void FormUnixTimeAndToMD5()
        {
            Assert.Equal(new DateTime(2001, 9, 9, 1, 46, 40, DateTimeKind.Utc), Utility.FormUnixTime(1000000000).ToUniversalTime());
            Assert.Equal(DateTimeKind.Local, Utility.FormUnixTime(0).Kind);
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utility.ToMD5("abc"));
        }
    }
}
