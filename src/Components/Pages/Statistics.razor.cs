/*
 * Shows counts and condition pie charts for the poles, signs and lines in the current user's area.
 * OnInitializedAsync runs LoadStatisticsAsync once. That method reads the user's area id, asks the
 * pole and line services for their records, deserialises the JSON and fills the count fields and
 * the three PieChart item lists. BuildRenderTree only reads those fields, so the page first
 * renders with zeros and empty charts and renders again once loading finishes. Signs are not
 * fetched separately; they are collected from the poles returned.
 */
using System.Text.Json;
using Common.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ParkingGIS.Components.Shared;
using ParkingGIS.Services;

namespace ParkingGIS.Components.Pages
{
    [Route("/Statistics")]
    public class Statistics : ComponentBase
    {
        /// <summary>
        /// Added as a bare attribute to every element so that this page's scoped CSS rules apply.
        /// </summary>
        private const string CssScope = "b-w9bygakd25";

        [Inject] private IKeepUserData keepUserData { get; set; }
        [Inject] private ILineService lineService { get; set; }
        [Inject] private IPolesService poleService { get; set; }

        int TotalStands { get; set; }
        private int GoodConditionStands { get; set; }
        private int BadConditionStands { get; set; }
        private int NeedRestorationStands { get; set; }
        /// <summary>
        /// Each chart list holds three items in fixed order for condition 0, 1 and 2, coloured
        /// green, orange and red.
        /// </summary>
        private List<PieChart.PieChartItem> Stands { get; set; } = new List<PieChart.PieChartItem>();

        private int TotalPlates { get; set; }
        private int GoodConditionPlates { get; set; }
        private int BadConditionPlates { get; set; }
        private int NeedRestorationPlates { get; set; }
        private List<PieChart.PieChartItem> Signs { get; set; } = new List<PieChart.PieChartItem>();

        int TotalLines { get; set; }
        int GoodConditionLines { get; set; }
        int BadConditionLines { get; set; }
        int NeedRepairLines { get; set; }
        private List<PieChart.PieChartItem> Lines { get; set; } = new List<PieChart.PieChartItem>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Three identical sections follow, each with a heading, a total and a 300 by 300
            // PieChart; sequence numbers are literals unique across the method, so a new section
            // must take fresh numbers.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "vh-100 overflow-y-scroll");
            builder.AddAttribute(2, CssScope);
            builder.AddMarkupContent(3, $"<div class=\"container pt-4 text-center\" {CssScope}><h4 {CssScope}>Στατιστικά</h4></div>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "fullDiv flex-column text-center px-4");
            builder.AddAttribute(6, CssScope);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "container pb-3 pt-4 mb-1 main-Divs");
            builder.AddAttribute(9, CssScope);
            builder.AddMarkupContent(10, $"<label class=\"mb-3 h-stats\" {CssScope}>Για τους στήλους:</label>");
            builder.OpenElement(11, "p");
            builder.AddAttribute(12, CssScope);
            builder.AddMarkupContent(13, "Υπάρχουν ");
            builder.OpenElement(14, "strong");
            builder.AddAttribute(15, CssScope);
            builder.AddContent(16, TotalStands);
            builder.CloseElement();
            builder.AddMarkupContent(17, " στήλοι καταχωρημένοι στο σύστημα.");
            builder.CloseElement();
            builder.OpenComponent<PieChart>(18);
            builder.AddAttribute(19, "Data", Stands);
            builder.AddAttribute(20, "Width", 300);
            builder.AddAttribute(21, "Height", 300);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "container pb-3 pt-4 mb-1 main-Divs");
            builder.AddAttribute(24, CssScope);
            builder.AddMarkupContent(25, $"<label class=\"mb-3 h-stats\" {CssScope}>Για τις πινακίδες:</label>");
            builder.OpenElement(26, "p");
            builder.AddAttribute(27, CssScope);
            builder.AddMarkupContent(28, "Υπάρχουν ");
            builder.OpenElement(29, "strong");
            builder.AddAttribute(30, CssScope);
            builder.AddContent(31, TotalPlates);
            builder.CloseElement();
            builder.AddMarkupContent(32, " πινακίδες καταχωρημένες στο σύστημα.");
            builder.CloseElement();
            builder.OpenComponent<PieChart>(33);
            builder.AddAttribute(34, "Data", Signs);
            builder.AddAttribute(35, "Width", 300);
            builder.AddAttribute(36, "Height", 300);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "container pb-3 pt-4 mb-1 main-Divs");
            builder.AddAttribute(39, CssScope);
            builder.AddMarkupContent(40, $"<label class=\"mb-3 h-stats\" {CssScope}>Για τις Διαγραμμήσεις:</label>");
            builder.OpenElement(41, "p");
            builder.AddAttribute(42, CssScope);
            builder.AddMarkupContent(43, "Υπάρχουν ");
            builder.OpenElement(44, "strong");
            builder.AddAttribute(45, CssScope);
            builder.AddContent(46, TotalLines);
            builder.CloseElement();
            builder.AddMarkupContent(47, " διαγραμμίσεις καταχωρημένες στο σύστημα.");
            builder.CloseElement();
            builder.OpenComponent<PieChart>(48);
            builder.AddAttribute(49, "Data", Lines);
            builder.AddAttribute(50, "Width", 300);
            builder.AddAttribute(51, "Height", 300);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Poles and lines are fetched one after the other and handled independently: if a request
        /// fails or returns an empty body, that section keeps its zero total and empty chart list
        /// while the other can still load.
        /// </summary>
        private async Task LoadStatisticsAsync()
        {
            var userAreaId = await keepUserData.GetUserArea();
            var resultPoles = await poleService.GetAllPoles(userAreaId);
            if (resultPoles.IsSuccessful && !string.IsNullOrEmpty(resultPoles.Content))
            {
                // Case-insensitive matching lets JSON property names differ in case from the
                // model's property names, such as camelCase keys.
                var listpoles = JsonSerializer.Deserialize<List<Pole>>(resultPoles.Content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                // Records with Condition -2 are left out of the total and of every slice. For
                // example, conditions 0, 0, 1, 2, -2, 3 give a total of 5 and slices of 2, 1 and
                // 1, and the 3 counts only toward the total.
                var Polelist = listpoles.FindAll(s => s.Condition != -2);

                TotalStands = Polelist.Count();
                GoodConditionStands = Polelist.Where(c => c.Condition == 0).Count();
                BadConditionStands  = Polelist.Where(c=> c.Condition == 1).Count();
                NeedRestorationStands = Polelist.Where(c => c.Condition == 2).Count(); 

                // Items are appended to the existing list rather than a new one, so this relies on
                // running once per component instance, as OnInitializedAsync does; a second run
                // would add a second set of slices.
                Stands.Add(new PieChart.PieChartItem { Label = "Καλός", Color = "#00cc00", Value = GoodConditionStands });
                Stands.Add(new PieChart.PieChartItem { Label = "Φθαρμένος", Color = "#ff9900", Value = BadConditionStands });
                Stands.Add(new PieChart.PieChartItem { Label = "Χρειάζεται επισκευή", Color = "#ff0000", Value = NeedRestorationStands });

                List<Sign> AllSigns = new List<Sign>();
                // Signs are taken only from poles that passed the -2 filter, so a sign on an
                // excluded pole is not counted even if its own condition is 0; each sign's own -2
                // filter is then applied.
                foreach (var pole in Polelist)
                {
                    AllSigns.AddRange(pole.Signs.FindAll(s => s.Condition != -2));
                }

                TotalPlates = AllSigns.Count();
                GoodConditionPlates = AllSigns.Where(c => c.Condition == 0).Count();
                BadConditionPlates = AllSigns.Where(c => c.Condition == 1).Count();
                NeedRestorationPlates = AllSigns.Where(c => c.Condition == 2).Count();

                Signs.Add(new PieChart.PieChartItem { Label = "Καλή", Color = "#00cc00", Value = GoodConditionPlates });
                Signs.Add(new PieChart.PieChartItem { Label = "Φθαρμένη", Color = "#ff9900", Value = BadConditionPlates });
                Signs.Add(new PieChart.PieChartItem { Label = "Χρειάζεται επισκευή", Color = "#ff0000", Value = NeedRestorationPlates });
            }

            // Runs whether or not the pole request succeeded and uses the same area id.
            var resultLines = await lineService.GetAllLines(userAreaId);
            if (resultLines.IsSuccessful && !string.IsNullOrEmpty(resultLines.Content))
            {
                var listlines = JsonSerializer.Deserialize<List<Line>>(resultLines.Content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                // Uses the same -2 filter and 0/1/2 split as for poles; a condition outside these
                // still counts toward TotalLines.
                var Linelist = listlines.FindAll(s => s.Condition != -2);

                TotalLines= Linelist.Count();
                GoodConditionLines = Linelist.Where(c => c.Condition == 0).Count();
                BadConditionLines = Linelist.Where(c => c.Condition == 1).Count();
                NeedRepairLines = Linelist.Where(c => c.Condition == 2).Count();

                Lines.Add(new PieChart.PieChartItem { Label = "Καλή", Color = "#00cc00", Value = GoodConditionLines });
                Lines.Add(new PieChart.PieChartItem { Label = "Φθαρμένη", Color = "#ff9900", Value = BadConditionLines });
                Lines.Add(new PieChart.PieChartItem { Label = "Χρειάζεται επισκευή", Color = "#ff0000", Value = NeedRepairLines });
            }
        }
        /// <summary>
        /// Because this is awaited, Blazor renders once when loading first yields and again when it
        /// completes, and the second render is when the filled counts and charts appear.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadStatisticsAsync();
        }
    }
}
