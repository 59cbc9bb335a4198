using System.Collections.Generic;
using Evtero;
using Evtero.Graphics;
using Evtero.Scene;
using Newtonsoft.Json.Linq;

namespace Plugin.VideoSlot {
	/// <summary>
	/// The pay lines of the current reel view, by index (0-based). Read either from a precalculated
	/// file, {"lines": [{"color": "FF8000", "points": [[x, y], ...]}, ...]}, or from the lines config,
	/// {"lines": [{"color": "FF8000", "cells": [row of reel 1, row of reel 2, ...]}, ...]} with 1-based
	/// rows, laid through the centres of the icon placeholders.
	/// </summary>
	internal static class LinesMngr {
		private static readonly List<LineDefinition> lines = new List<LineDefinition>();

		public static void InitPrecalculated(JObject config) {
			lines.Clear();
			foreach (JObject lineJson in (JArray)config["lines"]) {
				var refractions = new List<ScreenPoint>();
				foreach (JArray point in (JArray)lineJson["points"])
					refractions.Add(new ScreenPoint((int)point[0], (int)point[1]));
				lines.Add(new LineDefinition(lines.Count + 1, ReadColor(lineJson["color"]), refractions));
			}
		}

		/// <summary>
		/// The placeholder pattern takes the 1-based row, then the 1-based reel. Each line runs from
		/// the left edge of its first cell, through the cell centres, to the right edge of its last
		/// cell. The width of the drawn line is given later, to BuildLine.
		/// </summary>
		public static void Init(SceneObject scene, string iconPlaceholderPattern, int lineWidth, int extensionTries, JObject config) {
			lines.Clear();
			foreach (JObject lineJson in (JArray)config["lines"]) {
				JArray rows = (JArray)lineJson["cells"];
				var cells = new List<ScreenPoint>(rows.Count);
				for (int reel = 0; reel < rows.Count; reel++) {
					SceneObjectModel model = scene.FindById<SceneObject>(string.Format(iconPlaceholderPattern, (int)rows[reel], reel + 1)).Model;
					int radiusX = model.Size.Width / 2, radiusY = model.Size.Height / 2;
					cells.Add(new Cell((int)model.Position.X + radiusX, (int)model.Position.Y + radiusY, radiusX, radiusY));
				}
				ScreenPoint first = cells[0], last = cells[cells.Count - 1];
				var left = new ScreenPoint(first.x - first.radiusX, first.y);
				var right = new ScreenPoint(last.x + last.radiusX, last.y);
				var definition = new LineDefinition(lines.Count + 1, ReadColor(lineJson["color"]), rows, left, right, false, extensionTries);
				definition.refractions = new List<ScreenPoint>(cells.Count + 2);
				definition.refractions.Add(left);
				definition.refractions.AddRange(cells);
				definition.refractions.Add(right);
				lines.Add(definition);
			}
		}

		public static int GetLinesCount() {
			return lines.Count;
		}

		public static Line BuildLine(int number, Sprite sprite, float width) {
			LineDefinition definition = lines[number];
			var points = new List<Vector2D>(definition.refractions.Count);
			foreach (ScreenPoint point in definition.refractions)
				points.Add(new Vector2D(point.x, point.y));
			return new Line(sprite, points, definition.color, width);
		}

		/// <summary>
		/// Text is hex as Utils.color reads it; a number is 0xRRGGBB.
		/// </summary>
		private static Color ReadColor(JToken color) {
			return color.Type == JTokenType.Integer ? Utils.color((int)color) : Utils.color((string)color);
		}
	}
}
