using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using _Application = Microsoft.Office.Interop.Excel._Application;


namespace SelteTra
{
    internal partial class AboutBox: Form
    {
        private readonly _Application xlApp;

        public AboutBox(_Application ExcelApp)
        {
            xlApp = ExcelApp;
            InitializeComponent();
            labelProductName.AppendText(AssemblyProduct);
            // Bolds only the first 13 characters, the designer's "Product Name:" prefix, not the
            // appended product name.
            labelProductName.Select(0, 13);
            labelProductName.SelectionFont = new Font("Microsoft Sans Serif", 8, FontStyle.Bold);
            labelVersion.AppendText(AssemblyVersion);
            // The 8 characters are the designer's "Version:" prefix. Only that prefix is bold.
            labelVersion.Select(0, 8);
            labelVersion.SelectionFont = new Font("Microsoft Sans Serif", 8, FontStyle.Bold);
            var copyrStr = AssemblyCopyright.Replace("20??", System.DateTime.Now.Year.ToString());
            labelCopyright.Text = copyrStr;
            labelCopyright.Font = new Font("Microsoft Sans Serif", 6);
        }

        #region Assembly Attribute Accessors

        /// <summary>
        /// Falls back to the assembly's file name when there is no Title attribute or the title is
        /// empty.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                // Get all Title attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // If there is at least one Title attribute
                if (attributes.Length > 0)
                {
                    // Select the first one
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // If it is not an empty string, return it
                    if (titleAttribute.Title != "")
                        return titleAttribute.Title;
                }
                // If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string AssemblyDescription
        {
            get
            {
                // Get all Description attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // If there aren't any Description attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Description attribute, return its value
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                // Get all Product attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // If there aren't any Product attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Product attribute, return its value
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                // Get all Copyright attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                // If there aren't any Copyright attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Copyright attribute, return its value
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        #endregion

        // Set About text
        public void SetAboutText(string text)
        {
            // Replaces the about text loaded from the form's resources.
            richTextAbout.Text = text;
        }

    }
}
