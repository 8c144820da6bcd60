/*
 * Holds one row of assessment details. It is built from a name made of underscore-separated
 * fields, or from an object array ordered like the type's property descriptors, and GetValues
 * turns it back into such an array.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace SelteTra {
    public class TableData {
        /// <summary>
        /// GetValues and FromValues both index this one collection, so an array produced by one
        /// matches the slots the other reads.
        /// </summary>
        private static PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(TableData));
        private static Regex splitLocation = new Regex(@"[,]+");

        [DisplayName(" ")]
        public bool selected { get; set; }

        [DisplayName("Assessment Identifier")]
        public string playbookID { get; set; }

        [DisplayName("Data Input Type")]
        public string dataInputType { get; set; }

        [DisplayName("Entity Name")]
        public string entityName { get; set; }

        [DisplayName("Country")]
        public string country { get; set; }

        [DisplayName("City")]
        public string city { get; set; }

        [DisplayName("Division")]
        public string division { get; set; }

        [Bindable(false)]
        public string tag { get; set; }

        public static TableData FromName(string name) {
            TableData result = null;
            var fields = name.Split('_');
            // At least four fields are needed and the first two must be non-empty, and fields
            // after the fourth are ignored; "P1_T2_Ent_DE,Berlin,Ops" gives country DE, city
            // Berlin and division Ops.
            if (fields != null && fields.Length >= 4) {
                if (string.IsNullOrEmpty(fields[0]) || string.IsNullOrEmpty(fields[1])) return null;

                result = new TableData {
                    playbookID = fields[0],
                    dataInputType = fields[1],
                    entityName = fields[2],
                };
                // A run of commas counts as one separator, so "DE,,Berlin" still gives country DE
                // and city Berlin.
                var arr = splitLocation.Split(fields[3]);
                if (arr != null) {
                    if (arr.Length > 0) result.country = arr[0];
                    if (arr.Length > 1) result.city = arr[1];
                    if (arr.Length > 2) result.division = arr[2];
                }
            }
            return result;
        }

        #region internal
        internal object[] GetValues() {
            object[] result = new object[props.Count];
            for (int i = 0; i < result.Length; i++) {
                result[i] = props[i].GetValue(this);
            }
            return result;
        }

        public static TableData FromValues(object[] values) {
            // An empty array or one with more values than properties gives null, and a value a
            // property cannot take is skipped, leaving that property at its default.
            if (values != null && values.Length > 0 && values.Length <= props.Count) {
                TableData result = new TableData();
                for (int i = 0; i < values.Length; i++) {
                    try {
                        props[i].SetValue(result, values[i]);
                    }
                    catch (Exception) { }
                }
                return result;
            }
            return null;
        }
        #endregion
    }
}
