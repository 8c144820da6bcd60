/*
 * Checks the report program's parsing rules without opening a window: which cell texts
 * MergeMethod.Parse treats as markers, how TableData.FromName splits a table name, and that
 * Options.Load falls back to defaults on an unreadable file. The last test calls TestEnv.Init
 * first, so that its static constructor has set XDG_CONFIG_HOME before the options path is built.
 * It then restores the user's options file, or deletes it if there was none.
 */
using System.IO;
using System.Reflection;
using Xunit;

namespace SelteTra.Tests
{
    public class RulesTests
    {
        [Theory]
        [InlineData("##sum", "sum")]
        [InlineData("##copy", "copy")]
        [InlineData("##criteria[pb_city]", "criteria")]
        [InlineData("##criteria[newline]", "criteria")]
        public void ParseGivesTheMarkersMethod(string text, string mode)
        {
            // The mode is the word after ## and before any bracket, so ##criteria[pb_city] gives
            // criteria.
            Assert.Equal(mode, MergeMethod.Parse(text).Mode.ToString());
        }

        [Theory]
        [InlineData("sum")]
        [InlineData("##total")]
        [InlineData("Total ##sum")]
        [InlineData("")]
        [InlineData(null)]
        public void ParseLeavesOtherTextAlone(string text)
        {
            Assert.Null(MergeMethod.Parse(text));
        }

        [Theory]
        [InlineData("PB_T1_Acme")]
        [InlineData("_T1_Acme_France")]
        [InlineData("PB__Acme_France")]
        public void FromNameRefusesNamesWithoutIdTypeEntityAndLocation(string name)
        {
            // Each name lacks one part: the first has no location part, the second an empty first
            // part and the third an empty second part.
            Assert.Null(TableData.FromName(name));
        }

        [Fact]
        public void FromNameSplitsTheLocationOnRunsOfCommas()
        {
            var data = TableData.FromName("PB_T1_Acme_France,,Paris");
            // France,,Paris gives exactly two parts, so a run of commas counts as one separator
            // and division stays null.
            Assert.Equal(new[] { "France", "Paris", null }, new[] { data.country, data.city, data.division });
        }

        [Fact]
        public void OptionsFromABrokenFileAreTheDefaults()
        {
            TestEnv.Init();
            var file = Utils.GetUserDataLocation(Consts.CompanyName, Consts.ProductName) + Consts.AppOptionsFileName;
            var saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
            try
            {
                File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
                // Load is static and non-public, so it is found and invoked through reflection.
                var options = (Options)typeof(Options).GetMethod("Load", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                Assert.True(options.FormSize.IsEmpty);
                Assert.Null(options.ReportDir);
            }
            finally
            {
                // Puts back the saved bytes, or removes the three-byte file when no options file
                // existed before.
                if (saved != null) File.WriteAllBytes(file, saved); else File.Delete(file);
            }
        }
    }
}
