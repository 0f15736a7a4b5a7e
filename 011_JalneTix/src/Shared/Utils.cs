/*
 * Converts Revit geometry, which is in feet, into millimetre 2D geometry as integer IntPoint and
 * PFPoint values or float Point2D values, and converts back. It also reads room boundaries and
 * turns them into polygons, handles licence checking and sets up the asset library folder. Room
 * boundaries follow one path: GetBoundaryLoops, then LoopToPolygon or LoopToPolygon2D, then
 * ToPolygons, ToPolygonFloat or ToPolygonWithHoles. Integer conversions round to whole millimetres
 * and drop Z. The alias uNS is declared outside the namespace, so it binds to the top-level Utils
 * rather than to this class.
 */
using uNS = Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime;
using System.Windows.Media.Imaging;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ClipperLib;
using Dorvomex.RevitAsset;
using Dorvomex.Settings;
using UtilsGeometry = Geometry;
using Geometry;
using System.Diagnostics;

namespace JalneTix.Shared
{
	public static partial class Utils
	{
		/// <summary>
		/// Exact number of millimetres in an international foot; every feet-to-millimetre
		/// conversion here multiplies or divides by it.
		/// </summary>
		public const double MMInFeet = 304.8;

		public const string defaultRevitAssetLibraryFolder = "revit_asset_library";
		public const string defaultRevitAssetLibraryName = "library.json";
		public const string exportFittingGeometryPreFix = "export_fitting_geometry";
		public const string revitNextVersionString = ".0001";

		#region Internal Methods

		/// <summary>
		/// Returns whether the TorbeFen licence is valid. When no licence exists it first runs a
		/// sign-up owned by the Revit window; a failed sign-up shows a dialog and returns false
		/// before the settings are touched.
		/// </summary>
		static internal bool CheckLic()
		{
			var check = new PluginUtils.Check("TorbeFen");
            var checkResult = check.CheckLicense(5);

			// if license doesn't exist, do sign up if possible
			if (!checkResult.LicenseExists)
			{
                var sign_up = new RevitRhino.LicenseUtils(GetHandle(), "TorbeFen");
                if (!sign_up.SignUp())
                {
					TaskDialog.Show("Oops", "Not a successful sign up"); return false;
				}
				// Re-checked after a successful sign-up, so the steps below work on the new
				// licence state.
				checkResult = check.CheckLicense(5);
			}

			// update license
			CustomSettingsPresenter.Load(PluginUtils.Utilities.GetCustomSettingsPath("TorbeFen"));
			// The licence type is stored even when the check fails, so the settings file always
			// holds the latest result.
			CustomSettingsPresenter.CustomSettings.LicenseType = checkResult.LicenseType;
			CustomSettingsPresenter.Save(PluginUtils.Utilities.GetCustomSettingsPath("TorbeFen"));

			// feedback
			if (!checkResult.Ok)
			{
				TaskDialog.Show("Oops", checkResult.FeedBack);
            }


            return checkResult.Ok;
		}

		static internal IntPtr GetHandle()
		{
			// FirstOrDefault returns null when no process named "Revit" is running; the handle is
			// then zero, which LicenseUtils takes as no owner window.
			return Process.GetProcessesByName("Revit").FirstOrDefault()?.MainWindowHandle ?? IntPtr.Zero;
		}

		/// <summary>
		/// Families whose name contains "PF" are named by the family alone; others get "Family
		/// Type", e.g. family "Desk" with type "120x60" gives "Desk 120x60".
		/// </summary>
		public static string FullName(this FamilySymbol familySymbol)
		{
			if (familySymbol.FamilyName.Contains("PF"))
				return familySymbol.FamilyName;
			return familySymbol.FamilyName + " " + familySymbol.Name;
		}

		public static string FullName(this WallType wallType)
		{
			return wallType.FamilyName + " " + wallType.Name;
		}

		public static XYZ ToXYZ(this Element element)
		{
			return (element.Location as LocationPoint).Point;
		}

		/// <summary>
		/// Drops Z and rounds X and Y to whole millimetres; ToIntPoint and ToPFPoint do the same
		/// into their own types. Example: (1, 2.5, 9) ft gives (305, 762).
		/// </summary>
		public static IntPoint XYZToIntPoint(this XYZ p)
		{
			return new IntPoint((long)FeetToMM(p.X), (long)FeetToMM(p.Y));
		}

		public static UtilsGeometry.Float.Point2D ToPoint2D(this XYZ point)
		{
			return new UtilsGeometry.Float.Point2D(FeetToMMFloat(point.X), FeetToMMFloat(point.Y));
		}

		public static IntPoint ToIntPoint(this XYZ point)
		{
			return new IntPoint((long)FeetToMM(point.X), (long)FeetToMM(point.Y));
		}

		public static PFPoint ToPFPoint(this XYZ point)
		{
			return new PFPoint((long)FeetToMM(point.X), (long)FeetToMM(point.Y));
		}

		public static int FeetToMM(double feet)
		{
			// Math.Round sends exact .5 midpoints to the even integer by default; 1 ft is 304.8 mm
			// and becomes 305.
			return (int)Math.Round(feet * MMInFeet);
		}

		public static double FeetToMMFloat(double feet)
		{
			return feet * MMInFeet;
		}

		/// <summary>
		/// Z is always 0. A round trip loses sub-millimetre detail: 1 ft becomes 305 mm, which
		/// comes back as about 1.00066 ft.
		/// </summary>
		public static XYZ ToXYZ(this IntPoint point)
		{
			return new XYZ(MMToFeet(point.X), MMToFeet(point.Y), 0);
		}

		public static XYZ ToXYZ(this PFPoint point)
		{
			return point.ToIntPoint().ToXYZ();
		}

		/// <summary>
		/// Compares the category id with the enum value; an element without a category never
		/// matches, so FilterByCategory rejects it.
		/// </summary>
		public static bool IsOf(this Element element, BuiltInCategory category)
		{
			if (element.Category == null)
				return false;
			return element.Category.Id.Value == (long)category;
		}
		/// <summary>
		/// On a failed type test the out value is set to default(T), so callers must check the
		/// return value first.
		/// </summary>
		internal static bool To<T>(this Element element, out T cast)
		{
			if (element is T t)
			{
				cast = t;
				return true;
			}
			cast = default;
			return false;
		}

		/// <summary>
		/// Lazy: elements not of type T are skipped silently, and the source is enumerated only
		/// when the result is.
		/// </summary>
		internal static IEnumerable<T> CastToType<T>(this IEnumerable<Element> elements)
		{
			foreach (var element in elements)
			{
				if (To<T>(element, out T e))
					yield return e;
			}
		}
		/// <summary>
		/// Returns the parameter as rounded millimetres, e.g. 3 ft gives 914.4, which becomes 914;
		/// returns 0 when the symbol lacks the parameter.
		/// </summary>
		public static int GetWidth(this FamilySymbol familySymbol, BuiltInParameter parameter)
		{
			Parameter p = familySymbol.get_Parameter(parameter);
			if (p != null)
				return p.AsDouble().FeetToRoundedMillimeter();
			return 0;
		}

		internal static int FeetToRoundedMillimeter(this double feet)
		{
			return (int)Math.Round(feet * MMInFeet);
		}

		internal static double MMToFeet(this long millimeters)
		{
			return MMToFeet((double)millimeters);
		}

		internal static double MMToFeet(this double millimeters)
		{
			return millimeters / MMInFeet;
		}

		public static XYZ ToVector(this Curve curve)
		{
			XYZ pt1 = curve.GetEndPoint(0);
			XYZ pt2 = curve.GetEndPoint(1);
			// Chord from start to end; for an arc this is not the curve's length or direction
			// along the arc.
			return pt2 - pt1;
		}

		/// <summary>
		/// Maps a direction to 0–3 with a 0.1 tolerance, and later checks override earlier ones.
		/// (1,0) gives 3, (0,-1) gives 2, (-1,0) gives 1, and (0,1) or a near-zero vector gives 0.
		/// The diagonal (1,-1) gives 2 because the Y test comes after the first X test.
		/// </summary>
		internal static int ToOrthogonalRotationInt(this XYZ vector)
		{
			int ret = 0;
			ret = vector.X > 0.1 ? 3 : ret;
			ret = vector.Y < -0.1 ? 2 : ret;
			ret = vector.X < -0.1 ? 1 : ret;
			return ret;
		}

		internal static IEnumerable<PFLine> ModelLinesToLines(this IEnumerable<ModelLine> mls)
		{
			foreach (var ml in mls)
			{
				yield return ToLine(ml.GeometryCurve);
			}
		}

		internal static PFLine ToLine(this Curve curve)
		{
			IntPoint start = XYZToIntPoint(curve.GetEndPoint(0));
			IntPoint end = XYZToIntPoint(curve.GetEndPoint(1));
			return new PFLine(start, end);
		}

		internal static UtilsGeometry.Float.Line2D ToLine2D(this Curve curve)
		{
			UtilsGeometry.Float.Point2D start = curve.GetEndPoint(0).ToPoint2D();
			UtilsGeometry.Float.Point2D end = curve.GetEndPoint(1).ToPoint2D();
			return new UtilsGeometry.Float.Line2D(start, end);
		}

		internal static UtilsGeometry.Float.Polyline2D ToPolyline(this Line line)
		{
			UtilsGeometry.Float.Point2D p0 = ToPoint2D(line.GetEndPoint(0));
			UtilsGeometry.Float.Point2D p1 = ToPoint2D(line.GetEndPoint(1));
			return new UtilsGeometry.Float.Polyline2D(new UtilsGeometry.Float.Point2D[] { p0, p1 });
		}

		internal static void EnsureActive(this FamilySymbol familySymbol)
		{
			if (familySymbol.IsActive == false)
				familySymbol.Activate();
		}

		internal static Curve ToRevitCurve(this PFLine line)
		{
			return line.ToRevitLine();
		}

		/// <summary>
		/// End points are rounded to whole millimetres first. Line.CreateBound rejects end points
		/// closer than Revit's short-curve tolerance.
		/// </summary>
		internal static Line ToRevitLine(this PFLine line)
		{
			var start = line.Start().ToXYZ();
			var end = line.End().ToXYZ();
			return Line.CreateBound(start, end);
		}

		public static Curve ToCurve(this Wall wall)
		{
			return (wall.Location as LocationCurve).Curve;
		}

		internal static List<Tuple<string, int>> ToReadableList(this List<IFullName> families)
		{
			return families.Select(f => f.ToTuple()).ToList();
		}

		public static List<PFPolygon> ToPolygons(this Room room, bool centerLines)
		{
			var boundarySegments = room.GetBoundaryLoops(centerLines);
			var loops = new List<PFPolygon>();
			foreach (var loop in boundarySegments)
				loops.Add(LoopToPolygon(loop));
			return loops;
		}

		/// <summary>
		/// Keeps only the loop with the greatest total segment length and converts it through
		/// LoopToPolygon2D.
		/// </summary>
		public static UtilsGeometry.Float.Polygon2D ToPolygonFloat(this Room room, bool centerLines)
		{
			return LoopToPolygon2D(room.GetBoundaryLoops(centerLines).OrderByDescending(loop => loop.Sum(b => b.GetCurve().Length)).First());
		}

		/// <summary>
		/// Every loop is made counter-clockwise, then the loops are sorted by ascending area. The
		/// largest is the outer boundary, and the holes are taken from the same sorted sequence
		/// through TakeAllButLast.
		/// </summary>
		public static UtilsGeometry.Float.Polygon2DWithHoles ToPolygonWithHoles(this Room room, bool centerLines)
		{
			var boundaryLoops = room.GetBoundaryLoops(centerLines).Select(LoopToPolygon2D).ToList();
			for (int i = 0; i < boundaryLoops.Count; i++)
				boundaryLoops[i].MakeCCW();
			var sortedLoops = boundaryLoops.OrderBy(p => p.Area());
			var outer = sortedLoops.Last();
			var holes = uNS.Common.TakeAllButLast(sortedLoops).ToList();

			return new UtilsGeometry.Float.Polygon2DWithHoles(outer, holes);
		}

		/// <summary>
		/// Only the start point of each segment is kept, so a curved segment contributes a single
		/// vertex.
		/// </summary>
		static private XYZ[] LoopToPointArray(IList<BoundarySegment> loop)
		{
			XYZ[] ret = new XYZ[loop.Count];
			for (int i = 0; i < loop.Count; i++)
			{
				var pt = loop[i].GetCurve().GetEndPoint(0);
				ret[i] = pt;
			}
			return ret;
		}

		static private UtilsGeometry.Float.Polygon2D LoopToPolygon2D(IList<BoundarySegment> loop)
		{
			XYZ[] ptArray = LoopToPointArray(loop);
			UtilsGeometry.Float.Point2D[] ret = new UtilsGeometry.Float.Point2D[ptArray.Length];
			for (int i = 0; i < ptArray.Length; i++)
				ret[i] = ptArray[i].ToPoint2D();
			return new UtilsGeometry.Float.Polygon2D(ret);
		}

		internal static IList<IList<BoundarySegment>> GetBoundaryLoops(this Room room, bool centerLines)
		{
			SpatialElementBoundaryOptions boundaryOptions = new SpatialElementBoundaryOptions();
			// Center measures the boundary at wall centre lines, and Finish measures it at the
			// finish faces.
			boundaryOptions.SpatialElementBoundaryLocation = centerLines ? SpatialElementBoundaryLocation.Center : SpatialElementBoundaryLocation.Finish;

			return room.GetBoundarySegments(boundaryOptions);
		}

		/// <summary>
		/// Straight lines give their two rounded end points; any other curve is tessellated and
		/// each point rounded to millimetres.
		/// </summary>
		public static IntPoint[] ToIntPoints(this Curve curve)
		{
			if (curve.GetType() == typeof(Line))
				return curve.ToLine().Points;
			return curve.Tessellate().Select(XYZToIntPoint).ToArray();
		}

		public static PFPolygon LoopToPolygon(IList<BoundarySegment> loop)
		{
			List<IntPoint> ipList = new List<IntPoint>();
			for (int i = 0; i < loop.Count; i++)
			{
				// Consecutive segments in a closed loop share end points, so the last point of
				// each curve is dropped to avoid repeating vertices.
				var ips = uNS.Common.TakeAllButLast(loop[i].GetCurve().ToIntPoints());
				ipList.AddRange(ips);
			}
			var P = new PFPolygon(ipList);
			// Orientation is normalised to counter-clockwise regardless of the direction Revit
			// returns the loop in.
			P.MakeCCW();
			return P;
		}

		public static string RevitName(this Dorvomex.DrawingPlan.FurnitureObject furnitureObject)
		{
			return "PF_" + furnitureObject.Name.ToString();
		}

		public static BitmapImage ToBitmapImage(this System.Drawing.Bitmap bitmap)
		{
			using (var ms = new System.IO.MemoryStream())
			{
				bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				// Save leaves the stream at its end; it must be rewound before BitmapImage reads
				// it.
				ms.Position = 0;

				BitmapImage img = new BitmapImage();
				img.BeginInit();
				img.StreamSource = ms;
				// OnLoad reads the whole stream during EndInit, so the image stays valid after the
				// using block disposes the stream.
				img.CacheOption = BitmapCacheOption.OnLoad;
				img.EndInit();
				// Freezing makes the image read-only, so it can be used from threads other than
				// the one that created it.
				img.Freeze();
				return img;
			}
		}

		/// <summary>
		/// Axis-aligned box spanning the minimum and maximum vertex coordinate on each axis, as
		/// Domain1D reports them.
		/// </summary>
		public static BoundingBoxXYZ ToBoundingBox(this Mesh mesh)
		{
			var verts = mesh.Vertices;
			var xDomain = new UtilsGeometry.Float.Domain1D(verts.Select(v => v.X));
			var yDomain = new UtilsGeometry.Float.Domain1D(verts.Select(v => v.Y));
			var zDomain = new UtilsGeometry.Float.Domain1D(verts.Select(v => v.Z));
			return new BoundingBoxXYZ()
			{
				Min = new XYZ(xDomain.Min, yDomain.Min, zDomain.Min),
				Max = new XYZ(xDomain.Max, yDomain.Max, zDomain.Max)
			};
		}

		public static XYZ[] CornerPoints2D(this BoundingBoxXYZ bb)
		{
			// The four corners at Min.Z in order (minX,minY), (maxX,minY), (maxX,maxY),
			// (minX,maxY), which is counter-clockwise seen from above.
			return new XYZ[]
				{
					bb.Min,
					new XYZ(bb.Max.X, bb.Min.Y, bb.Min.Z),
					new XYZ(bb.Max.X, bb.Max.Y, bb.Min.Z),
					new XYZ(bb.Min.X, bb.Max.Y, bb.Min.Z),
				};
		}

		public static UtilsGeometry.Float.Polygon2D ToPolygon2D(this BoundingBoxXYZ bb)
		{
			return new UtilsGeometry.Float.Polygon2D(bb.CornerPoints2D().Select(p => p.ToPoint2D()));
		}

		internal static void SetDefaultRevitAssetLibraryFolder(CustomSettings settings)
		{
			var plugin_library_path = PluginUtils.Utilities.GetAppDataDirectoryApp("TorbeFen") + uNS.IO.directorySeparator + defaultRevitAssetLibraryFolder;
			var plugin_library_file_path = plugin_library_path + uNS.IO.directorySeparator + defaultRevitAssetLibraryName;
			// Falls back to the plugin's app-data folder when the configured folder is null, empty
			// or does not exist on disk.
			if (settings.FolderPathRevitLibrary == null || settings.FolderPathRevitLibrary.Length == 0 || !System.IO.Directory.Exists(settings.FolderPathRevitLibrary))
			{
				if (!System.IO.Directory.Exists(plugin_library_path))
				{
					uNS.IO.CreateDirectoryIfNotExists(plugin_library_path);
					// The empty library file is written only when this call has just created the
					// directory.
					if (!System.IO.File.Exists(plugin_library_file_path))
						uNS.IO.SaveSerialized(new Dorvomex.RevitAsset.Asset.Library(), plugin_library_path + uNS.IO.directorySeparator + defaultRevitAssetLibraryName, true);
				}
				// Only the in-memory settings are changed; persisting them is left to the caller.
				// LoadRevitAssetLibrary then reads library.json from this folder.
				settings.FolderPathRevitLibrary = plugin_library_path;
            }
		}

		/// <summary>
		/// The asset library in the library folder of the settings (an empty library when the file
		/// is missing or unreadable).
		/// </summary>
		internal static Dorvomex.RevitAsset.Asset.Library LoadRevitAssetLibrary(CustomSettings settings)
		{
			return uNS.IO.DeserializedObjectFromFilePath<Dorvomex.RevitAsset.Asset.Library>(settings.FolderPathRevitLibrary + uNS.IO.directorySeparator + defaultRevitAssetLibraryName, true);
		}

		/// <summary>
		/// The two English variants of Revit, matching the language requirement in
		/// Errors.errorUnsupportedLanguage.
		/// </summary>
		public static HashSet<LanguageType> supportedLanguageTypes = new HashSet<LanguageType>
		{
			LanguageType.English_USA,
			LanguageType.English_GB,
		};



		#endregion // Internal Methods
	}
}
