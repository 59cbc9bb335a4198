/*
 * Drives a progress bar model: progress sets the horizontal scale and blends the color from its
 * starting value toward red; for example, 0.5 halves the width and mixes both colors evenly.
 */
using Evtero;
using Evtero.Scene;

namespace BrivaRix.Common.Screens.Contests
{
  public class ContestProgress
  {
    private readonly SceneObjectModel _model;
    private readonly Color _initialColor;
    private static readonly Color ProgressRedColor = new Color(255, 61, 26);

    public ContestProgress(SceneObjectModel model)
    {
      _model = model;
      _initialColor = model.Color;
    }

    public void Update(double progress)
    {
      _model.Scale = new Vector2D((float)progress, _model.Scale.Y);
      _model.Color = Color.LinearInterpolation(_initialColor, ProgressRedColor, (float)progress);
    }
  }
}
