using System.Linq;
using Xunit;

namespace SelteTra.Tests
{
    public class AddinStartTests
    {
        static bool TabVisible(ExcelHost.Host host, string caption) =>
            host.Run("ribbon").Split('\n').Any(l => l.StartsWith("Tab ") && l.Contains("\"" + caption + "\" visible=True"));

        [Fact]
        public void AssessmentTabShowsOnlyForAnAssessmentWorkbook()
        {
            AddinTestEnv.WithHost(new[] { AddinTestEnv.AssessmentBook() }, host =>
            {
                Assert.True(TabVisible(host, "Assessment"));
                Assert.False(TabVisible(host, "Insert"));
                host.App.Workbooks.Open(AddinTestEnv.PlainBook());
                Assert.False(TabVisible(host, "Assessment"));
                Assert.True(TabVisible(host, "Insert"));
            });
        }
    }
}
