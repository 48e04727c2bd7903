using Microsoft.AspNetCore.Components;
using AntDesign;
using System.Collections.Generic;

namespace BRANELOR.Dashboard.WebApp.Client.Pages
{
    [Route("/mcsmenu")]
    public partial class BRANELORMenu
    {
        /// <summary>
        /// Supplied by an ancestor CascadingValue named "PreviousPage"; the markup marks
        /// Installation Insights active for "InstallationInsights" and Scheme Insights for
        /// "SchemeInsights", the last segments of their addresses, neither otherwise.
        /// </summary>
        [CascadingParameter(Name = "PreviousPage")] public string PreviousPage { get; set; }
        /// <summary>
        /// Keys must match menuItems exactly, since MouseOver and MouseOut index with the indexer.
        /// </summary>
        public Dictionary<string, bool> ArrowStyle { get; set; } = new Dictionary<string, bool> { { "Glossary", false }, { "About", false }, { "Contact", false }, { "Press Centre", false } };
        public List<string> menuItems = new List<string> { "Glossary", "About", "Contact", "Press Centre"};

        public void MouseOver(string hoveredItem)
        {
            // An unknown key is added here rather than throwing.
            ArrowStyle[hoveredItem] = true;
        }
        public void MouseOut(string hoveredItem)
        {
            ArrowStyle[hoveredItem] = false;
        }
    }
}
