/*
 * Renders Data as an SVG pie, followed by a legend that lists every item with its value, zero
 * values included. Wedges start at the top and turn clockwise. Each positive item gets a wedge
 * path whose arc spans its share of the total. An item holding the whole total is drawn as a full
 * circle instead, because an arc cannot start and end at the same point.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ParkingGIS.Components.Shared
{
    /// <summary>
    /// An SVG pie whose slices are each item's share of the total, with a legend. A total of 0
    /// draws no slices.
    /// </summary>
    public class PieChart : ComponentBase
    {
        public class PieChartItem
        {
            public string Label { get; set; } = string.Empty;
            public string Color { get; set; } = string.Empty;
            public int Value { get; set; }
        }

        [Parameter] public List<PieChartItem> Data { get; set; } = new List<PieChartItem>();
        [Parameter] public int Width { get; set; } = 300;
        [Parameter] public int Height { get; set; } = 300;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            double total = Data.Sum(d => d.Value);
            // The radius is half the smaller side less 2 units, which keeps the edge inside the
            // view box. For example, 300 by 300 gives centre 150,150 and radius 148.
            double cx = Width / 2.0, cy = Height / 2.0, r = Math.Min(Width, Height) / 2.0 - 2;

            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "width", Width);
            builder.AddAttribute(2, "height", Height);
            builder.AddAttribute(3, "viewBox", $"0 0 {Width} {Height}");
            // Angles are in radians and SVG's y axis points down, so -π/2 is the top of the circle
            // and increasing angles turn clockwise.
            double angle = -Math.PI / 2;
            // A zero total filters out every item, so the division below never divides by zero.
            foreach (var item in Data.Where(d => d.Value > 0 && total > 0))
            {
                double share = item.Value / total;
                if (share >= 1)
                {
                    builder.OpenElement(4, "circle");
                    builder.AddAttribute(5, "cx", Num(cx));
                    builder.AddAttribute(6, "cy", Num(cy));
                    builder.AddAttribute(7, "r", Num(r));
                    builder.AddAttribute(8, "fill", item.Color);
                    builder.CloseElement();
                    continue;
                }
                // Worked example for values 1 and 3, with shares 0.25 and 0.75. The first wedge
                // runs from -π/2 to 0, top to right. The second runs from 0 round to 3π/2 with
                // large-arc flag 1, since its share exceeds half.
                double next = angle + share * 2 * Math.PI;
                string path = $"M {Num(cx)} {Num(cy)} L {Num(cx + r * Math.Cos(angle))} {Num(cy + r * Math.Sin(angle))} " +
                              $"A {Num(r)} {Num(r)} 0 {(share > 0.5 ? 1 : 0)} 1 {Num(cx + r * Math.Cos(next))} {Num(cy + r * Math.Sin(next))} Z";
                builder.OpenElement(9, "path");
                builder.AddAttribute(10, "d", path);
                builder.AddAttribute(11, "fill", item.Color);
                builder.CloseElement();
                angle = next;
            }
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "d-flex flex-wrap justify-content-center gap-3 mt-2");
            foreach (var item in Data)
            {
                builder.OpenElement(14, "span");
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "d-inline-block me-1");
                builder.AddAttribute(17, "style", $"width:12px;height:12px;background-color:{item.Color}");
                builder.CloseElement();
                builder.AddContent(18, $"{item.Label}: {item.Value}");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Writes at most two decimals, with a dot as separator whatever the current culture,
        /// because SVG numbers must use '.'.
        /// </summary>
        private static string Num(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
