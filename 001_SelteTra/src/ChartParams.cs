/*
 * Turns an INSERTCHART(...) directive found in text into chart settings: a title, label and value
 * ranges, a name and a size, plus a ToString for display. Parse never reads CellAddress from the
 * text, so it stays null until a caller sets it.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace SelteTra
{
    class ChartParams
    {
        public string CellAddress { get; set; }
        public string Title { get; set; }
        public string ValuesRange { get; set; }
        public string LabelsRange { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Takes the first INSERTCHART(...) in data and splits its arguments on commas by position:
        /// title, labels range, values range, name, width, height. E.g.
        /// INSERTCHART(Sales,A1:A5,B1:B5,"Chart1",400,300) gives Labels A1:A5, Values B1:B5, Name
        /// Chart1, 400 by 300. Missing or unparsable fields stay null or 0, and with no match
        /// nothing is filled in.
        /// </summary>
        public static ChartParams Parse(string data)
        {
            ChartParams chart = new ChartParams();
            var regex = Regex.Match(data, @"INSERTCHART\(([^)]+)\)");
            if (regex != null && regex.Groups.Count > 1)
            {
                var grp = regex.Groups[1];
                if (!string.IsNullOrEmpty(grp.Value))
                {
                    var ps = grp.Value.Split(new[] { ',' });
                    chart.Title = ps.Length > 0 ? ps[0] : null;
                    chart.LabelsRange = ps.Length > 1 ? ps[1] : null;
                    chart.ValuesRange = ps.Length > 2 ? ps[2] : null;
                    chart.Name = ps.Length > 3 ? ps[3].Trim(new[] { '"' }) : null;
                    var w = 0;
                    if (ps.Length > 4 && int.TryParse(ps[4], out w))
                        chart.Width = w;
                    if (ps.Length > 5 && int.TryParse(ps[5], out w))
                        chart.Height = w;
                }
            }

            return chart;
        }

        public override string ToString()
        {
            return $"Cell: {CellAddress ?? string.Empty}, Title: {Title}, Values: {ValuesRange}, Labels: {LabelsRange}, Name: {Name}, Width: {Width}, Height: {Height}";
        }
    }
}
