/*
 * Four marker styles for graph points: a square or a circle, each light or dark.
 */
namespace NAssess.Engines.Reporting.Graphs {
  public enum PointStyle
  {
    LightSquare,
    LightCircle,
    DarkSquare,
    DarkCircle
  };
}
