/*
 * Draws onto two ZedGraph panes. The diagram pane gets a fixed ±1.2 square with a unit circle, and
 * the value pane is used as a column of text lines. DrawVectorDiagram clears and sets up both
 * panes, then handles each feeder entry on its own. It scales the feeder's voltages to its largest
 * voltage and its currents to its largest current, and adds an arrow with a label for each phase.
 * It then writes the per-phase readings and the frequency as lines further down the value pane.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using ZedGraph;

namespace ARM.Common
{
    /// <summary>
    /// Draws the vector diagram of a feeder's instant values (DM.ReadDataForVector): the phase
    /// voltages and currents as arrows from the centre on the diagram pane, their values on the value
    /// pane. Ua points right; Ub and Uc lag Ua by their angles, each current lags its voltage by the
    /// phase's angle U^I. Voltages reach the unit circle, currents 0.7 of it.
    /// </summary>
    public class VectorDiagramPainter
    {
        private static readonly string[] Phases = { "A", "B", "C" };

        /// <summary>
        /// data: by feeder id the values; "_selecedLinks" the feeders drawn (id, name; null: all),
        /// "_colors" the colours of the phases A, B, C.
        /// </summary>
        public void DrawVectorDiagram(DM dm, GraphPane valuePane, GraphPane diagramPane, Hashtable data)
        {
            var links = data["_selecedLinks"] as Dictionary<int, string>;
            // When a colour list has fewer than three colours, it is reused in turn through p %
            // colors.Count. With two colours, phase C gets the first one.
            var colors = data["_colors"] as List<Color> ?? new List<Color> { Color.Gold, Color.Green, Color.Red };

            PrepareDiagram(diagramPane);
            PrepareValues(valuePane);
            // y is the top of the next text line as a fraction of the chart. Each feeder takes
            // four lines at 0.08 apart: the first feeder uses 0.05 to 0.29, the second starts at
            // 0.37, and the third at 0.69.
            double y = 0.05;
            foreach (DictionaryEntry entry in data)
            {
                var values = entry.Value as Dictionary<string, double>;
                // The "_colors" and "_selecedLinks" entries, and any other entry without an int
                // key and a double dictionary, are skipped here.
                if (!(entry.Key is int) || values == null || (links != null && !links.ContainsKey((int)entry.Key)))
                    continue;
                // Scaling is per feeder. With UA 230, UB 220 and UC 225, Ua is drawn at length 1.0
                // and Ub at about 0.957.
                double uMax = Math.Max(values["UA"], Math.Max(values["UB"], values["UC"]));
                double iMax = Math.Max(values["IA"], Math.Max(values["IB"], values["IC"]));
                for (int p = 0; p < 3; p++)
                {
                    // Angles are in radians, measured counter-clockwise. A PHANGB of 2.094 (120°)
                    // puts Ub at -2.094, which is 120° clockwise from Ua.
                    double uAngle = p == 0 ? 0 : -values["PHANG" + Phases[p]];
                    // With Ua at 0 and PFANGA at 0.5236, Ia is drawn at -0.5236, which is 30°
                    // below Ua.
                    double iAngle = uAngle - values["PFANG" + Phases[p]];
                    Color color = colors[p % colors.Count];
                    // When every value of a kind is zero, the arrows get length 0 at the centre,
                    // which avoids a division by zero.
                    AddArrow(diagramPane, "U" + Phases[p].ToLower(), uMax > 0 ? values["U" + Phases[p]] / uMax : 0, uAngle, color, 2f);
                    AddArrow(diagramPane, "I" + Phases[p].ToLower(), iMax > 0 ? 0.7 * values["I" + Phases[p]] / iMax : 0, iAngle, color, 1f);
                    // PFANG is stored in radians, so it is turned into degrees only for the text.
                    AddValue(valuePane, ref y, string.Format("U{0} = {1:0.##}  I{0} = {2:0.###}  \u03C6 = {3:0.#}\u00B0",
                        Phases[p].ToLower(), values["U" + Phases[p]], values["I" + Phases[p]], values["PFANG" + Phases[p]] * 180 / Math.PI), color);
                }
                AddValue(valuePane, ref y, string.Format("f = {0:0.##}", values["FREQ"]), Color.Black);
            }
        }

        private static void PrepareDiagram(GraphPane pane)
        {
            pane.CurveList.Clear();
            pane.GraphObjList.Clear();
            pane.Title.IsVisible = false;
            pane.XAxis.Type = AxisType.Linear;
            // The square is 1.2 wide on each side, which leaves room for the labels placed 1.08
            // out from a full-length arrow.
            pane.XAxis.Scale.Min = pane.YAxis.Scale.Min = -1.2;
            pane.XAxis.Scale.Max = pane.YAxis.Scale.Max = 1.2;
            pane.XAxis.IsVisible = pane.YAxis.IsVisible = false;
            pane.XAxis.MajorGrid.IsZeroLine = pane.YAxis.MajorGrid.IsZeroLine = true;
            var circle = new PointPairList();
            // The angle runs from 0 to 360 inclusive in 5° steps, giving 73 points, so the last
            // point meets the first and the circle closes.
            for (int a = 0; a <= 360; a += 5)
                circle.Add(Math.Cos(a * Math.PI / 180), Math.Sin(a * Math.PI / 180));
            LineItem line = pane.AddCurve("", circle, Color.LightGray, SymbolType.None);
            line.Label.IsVisible = false;
            pane.Legend.IsVisible = false;
        }

        private static void PrepareValues(GraphPane pane)
        {
            pane.CurveList.Clear();
            pane.GraphObjList.Clear();
            pane.Title.IsVisible = false;
            pane.XAxis.IsVisible = pane.YAxis.IsVisible = false;
            pane.XAxis.Scale.Min = pane.YAxis.Scale.Min = 0;
            pane.XAxis.Scale.Max = pane.YAxis.Scale.Max = 1;
            pane.Legend.IsVisible = false;
        }

        private static void AddArrow(GraphPane pane, string name, double length, double angle, Color color, float width)
        {
            double x = length * Math.Cos(angle), y = length * Math.Sin(angle);
            // Each arrow starts at the origin, so only the tip position depends on the value and
            // angle.
            pane.GraphObjList.Add(new ArrowObj(color, 10f, 0, 0, x, y) { Line = { Width = width } });
            // The label sits 8% beyond the tip along the same direction. For a zero-length arrow
            // it falls on the centre.
            var text = new TextObj(name, x * 1.08, y * 1.08) { FontSpec = { FontColor = color, Size = 16, Border = { IsVisible = false }, Fill = { IsVisible = false } } };
            pane.GraphObjList.Add(text);
        }

        private static void AddValue(GraphPane pane, ref double y, string text, Color color)
        {
            // The position is given as a chart fraction from the top-left, so it does not depend
            // on the pane's axis scale.
            var obj = new TextObj(text, 0.02, y, CoordType.ChartFraction, AlignH.Left, AlignV.Top)
            {
                FontSpec = { FontColor = color, Size = 20, Border = { IsVisible = false }, Fill = { IsVisible = false } }
            };
            pane.GraphObjList.Add(obj);
            y += 0.08;
        }
    }
}
