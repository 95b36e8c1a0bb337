// Stand-in for RhinoCommon (Rhino is the host; not served here): points, vectors, planes, transforms, boxes, curves, text and other geometry.
using System.Text.Json.Serialization;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry.Collections;
using Rhino.Runtime;

namespace Rhino.Geometry
{
  public struct Point2d
  {
    public Point2d(double x, double y) { X = x; Y = y; }
    public double X { get; set; }
    public double Y { get; set; }
    public override string ToString() => FormattableString.Invariant($"{X},{Y}");
  }

  public struct Point3d : IEquatable<Point3d>
  {
    public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public Point3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
    public static Point3d Origin => new(0, 0, 0);
    public static Point3d Unset => new(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
    public double DistanceTo(Point3d other) => (this - other).Length;
    public static Point3d operator +(Point3d p, Vector3d v) => new(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
    public static Point3d operator +(Point3d p, Point3d q) => new(p.X + q.X, p.Y + q.Y, p.Z + q.Z);
    public static Vector3d operator -(Point3d p, Point3d q) => new(p.X - q.X, p.Y - q.Y, p.Z - q.Z);
    public static Point3d operator *(Point3d p, double t) => new(p.X * t, p.Y * t, p.Z * t);
    public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Point3d a, Point3d b) => !(a == b);
    public bool Equals(Point3d other) => this == other;
    public override bool Equals(object obj) => obj is Point3d p && this == p;
    public override int GetHashCode() => HashCode.Combine(X, Y, Z);
    public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
  }

  public struct Vector3d : IEquatable<Vector3d>
  {
    public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public Vector3d(Point3d point) : this(point.X, point.Y, point.Z) { }
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
    public static Vector3d XAxis => new(1, 0, 0);
    public static Vector3d YAxis => new(0, 1, 0);
    public static Vector3d ZAxis => new(0, 0, 1);
    public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
    public bool Unitize() { double l = Length; if (l <= 0) return false; X /= l; Y /= l; Z /= l; return true; }
    public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
    public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    public static Vector3d operator *(Vector3d v, double t) => new(v.X * t, v.Y * t, v.Z * t);
    public static Vector3d operator -(Vector3d a, Vector3d b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3d operator -(Vector3d a) => new(-a.X, -a.Y, -a.Z);
    public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
    public bool Equals(Vector3d other) => this == other;
    public override bool Equals(object obj) => obj is Vector3d v && this == v;
    public override int GetHashCode() => HashCode.Combine(X, Y, Z);
    public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
  }

  public struct Interval
  {
    public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
    public double T0 { get; set; }
    public double T1 { get; set; }
    public double Length => T1 - T0;
  }

  public struct Plane
  {
    public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
    {
      var x = xDirection; x.Unitize();
      var y = yDirection - x * (yDirection * x); y.Unitize();
      Origin = origin; XAxis = x; YAxis = y; ZAxis = Vector3d.CrossProduct(x, y);
    }
    public Point3d Origin { get; set; }
    public Vector3d XAxis { get; set; }
    public Vector3d YAxis { get; set; }
    public Vector3d ZAxis { get; set; }
    [JsonIgnore] public double OriginX { get => Origin.X; set => Origin = new Point3d(value, Origin.Y, Origin.Z); }
    [JsonIgnore] public double OriginY { get => Origin.Y; set => Origin = new Point3d(Origin.X, value, Origin.Z); }
    [JsonIgnore] public double OriginZ { get => Origin.Z; set => Origin = new Point3d(Origin.X, Origin.Y, value); }
    public static Plane WorldXY => new(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
    /// <summary>
    /// Only the origin and the length of ZAxis are checked, so a plane with non-unit or
    /// non-perpendicular X and Y axes still counts as valid here. RhinoCommon also requires the
    /// whole frame to be orthonormal.
    /// </summary>
    public bool IsValid => Origin.IsValid && Math.Abs(ZAxis.Length - 1) < 1e-9;
    public Plane Clone() => this;
    public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
    public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
    {
      var d = ptSample - Origin;
      ptPlane = new Point3d(d * XAxis, d * YAxis, d * ZAxis);
      return true;
    }
    public bool Translate(Vector3d delta) { Origin += delta; return true; }
    public bool Transform(Transform xform)
    {
      var o = xform * Origin;
      var x = xform * (Origin + XAxis) - o;
      var y = xform * (Origin + YAxis) - o;
      this = new Plane(o, x, y);
      return true;
    }
    public bool Rotate(double angleRadians, Vector3d rotationAxis) => Transform(Geometry.Transform.Rotation(angleRadians, rotationAxis, Origin));
  }

  public enum TransformRigidType { RigidReversal = -1, NotRigid = 0, Rigid = 1 }

  /// <summary>4x4 matrix acting on homogeneous points (row-major, points are columns).</summary>
  public struct Transform : IEquatable<Transform>
  {
    public Transform(double diagonalValue) : this() { M00 = M11 = M22 = diagonalValue; M33 = 1; }
    public double M00 { get; set; } public double M01 { get; set; } public double M02 { get; set; } public double M03 { get; set; }
    public double M10 { get; set; } public double M11 { get; set; } public double M12 { get; set; } public double M13 { get; set; }
    public double M20 { get; set; } public double M21 { get; set; } public double M22 { get; set; } public double M23 { get; set; }
    public double M30 { get; set; } public double M31 { get; set; } public double M32 { get; set; } public double M33 { get; set; }

    /// <summary>
    /// Row and column are not range-checked: any pair where row*4+column lands in 0..15 reads or
    /// writes some other cell. For example, (0,5) reaches M11, whereas RhinoCommon throws
    /// IndexOutOfRangeException for a row or column outside 0..3.
    /// </summary>
    public double this[int row, int column]
    {
      get => Get()[row * 4 + column];
      set { var m = Get(); m[row * 4 + column] = value; Set(m); }
    }
    double[] Get() => new[] { M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33 };
    void Set(double[] m)
    {
      M00 = m[0]; M01 = m[1]; M02 = m[2]; M03 = m[3]; M10 = m[4]; M11 = m[5]; M12 = m[6]; M13 = m[7];
      M20 = m[8]; M21 = m[9]; M22 = m[10]; M23 = m[11]; M30 = m[12]; M31 = m[13]; M32 = m[14]; M33 = m[15];
    }

    public static Transform Identity => new(1);
    public static Transform Translation(Vector3d motion) => new(1) { M03 = motion.X, M13 = motion.Y, M23 = motion.Z };
    public static Transform Scale(Point3d anchor, double scaleFactor)
    {
      var s = new Transform(scaleFactor);
      return Translation(new Vector3d(anchor)) * s * Translation(-new Vector3d(anchor));
    }
    public static Transform Rotation(double angleRadians, Point3d rotationCenter) => Rotation(angleRadians, Vector3d.ZAxis, rotationCenter);
    public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
    {
      var a = rotationAxis; a.Unitize();
      double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), t = 1 - c;
      var r = new Transform(1)
      {
        M00 = t * a.X * a.X + c, M01 = t * a.X * a.Y - s * a.Z, M02 = t * a.X * a.Z + s * a.Y,
        M10 = t * a.X * a.Y + s * a.Z, M11 = t * a.Y * a.Y + c, M12 = t * a.Y * a.Z - s * a.X,
        M20 = t * a.X * a.Z - s * a.Y, M21 = t * a.Y * a.Z + s * a.X, M22 = t * a.Z * a.Z + c,
      };
      var cv = new Vector3d(rotationCenter);
      return Translation(cv) * r * Translation(-cv);
    }

    public static Transform operator *(Transform a, Transform b)
    {
      double[] x = a.Get(), y = b.Get(), r = new double[16];
      for (int i = 0; i < 4; i++)
        for (int j = 0; j < 4; j++)
          for (int k = 0; k < 4; k++) r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
      var t = new Transform(); t.Set(r); return t;
    }
    public static Point3d operator *(Transform m, Point3d p)
    {
      double w = m.M30 * p.X + m.M31 * p.Y + m.M32 * p.Z + m.M33;
      if (w == 0) w = 1;
      return new Point3d((m.M00 * p.X + m.M01 * p.Y + m.M02 * p.Z + m.M03) / w,
                         (m.M10 * p.X + m.M11 * p.Y + m.M12 * p.Z + m.M13) / w,
                         (m.M20 * p.X + m.M21 * p.Y + m.M22 * p.Z + m.M23) / w);
    }
    public static bool operator ==(Transform a, Transform b) => a.Get().SequenceEqual(b.Get());
    public static bool operator !=(Transform a, Transform b) => !(a == b);
    public bool Equals(Transform other) => this == other;
    public override bool Equals(object obj) => obj is Transform t && this == t;
    public override int GetHashCode() => Get().Aggregate(17, (h, d) => h * 31 + d.GetHashCode());

    double Det3 => M00 * (M11 * M22 - M12 * M21) - M01 * (M10 * M22 - M12 * M20) + M02 * (M10 * M21 - M11 * M20);

    /// <summary>Splits an affine transform into translation and rotation when its linear part is orthonormal.</summary>
    public TransformRigidType DecomposeRigid(out Vector3d translation, out Transform rotation, double tolerance)
    {
      translation = new Vector3d(M03, M13, M23);
      rotation = this; rotation.M03 = rotation.M13 = rotation.M23 = 0;
      if (M30 != 0 || M31 != 0 || M32 != 0 || M33 != 1) return TransformRigidType.NotRigid;
      var c0 = new Vector3d(M00, M10, M20); var c1 = new Vector3d(M01, M11, M21); var c2 = new Vector3d(M02, M12, M22);
      double tol = Math.Max(tolerance, 1e-9);
      bool ortho = Math.Abs(c0.Length - 1) <= tol && Math.Abs(c1.Length - 1) <= tol && Math.Abs(c2.Length - 1) <= tol
                   && Math.Abs(c0 * c1) <= tol && Math.Abs(c1 * c2) <= tol && Math.Abs(c0 * c2) <= tol;
      if (!ortho) return TransformRigidType.NotRigid;
      return Det3 < 0 ? TransformRigidType.RigidReversal : TransformRigidType.Rigid;
    }

    /// <summary>Removes scaling from the linear part (each axis column is unitized); translation and rotation stay.</summary>
    public Transform StripScaling()
    {
      var r = this;
      var cols = new[] { new Vector3d(M00, M10, M20), new Vector3d(M01, M11, M21), new Vector3d(M02, M12, M22) };
      for (int i = 0; i < 3; i++) cols[i].Unitize();
      r.M00 = cols[0].X; r.M10 = cols[0].Y; r.M20 = cols[0].Z;
      r.M01 = cols[1].X; r.M11 = cols[1].Y; r.M21 = cols[1].Z;
      r.M02 = cols[2].X; r.M12 = cols[2].Y; r.M22 = cols[2].Z;
      return r;
    }


    public override string ToString()
    {
      var m = Get();
      return string.Join(",", Enumerable.Range(0, 4).Select(r => FormattableString.Invariant($"{m[r * 4]},{m[r * 4 + 1]},{m[r * 4 + 2]},{m[r * 4 + 3]}")));
    }
  }

  public struct BoundingBox
  {
    public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
    public BoundingBox(IEnumerable<Point3d> points)
    {
      this = Empty;
      foreach (var p in points ?? Enumerable.Empty<Point3d>()) Union(p);
    }
    public Point3d Min { get; set; }
    public Point3d Max { get; set; }
    public static BoundingBox Empty => new(new Point3d(1, 1, 1), new Point3d(-1, -1, -1));
    public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
    public Point3d Center => (Min + Max) * 0.5;
    public Vector3d Diagonal => Max - Min;
    public void Union(Point3d point)
    {
      if (!point.IsValid) return;
      if (!IsValid) { Min = Max = point; return; }
      Min = new Point3d(Math.Min(Min.X, point.X), Math.Min(Min.Y, point.Y), Math.Min(Min.Z, point.Z));
      Max = new Point3d(Math.Max(Max.X, point.X), Math.Max(Max.Y, point.Y), Math.Max(Max.Z, point.Z));
    }
    public void Union(BoundingBox other)
    {
      if (!other.IsValid) return;
      if (!IsValid) { this = other; return; }
      Union(other.Min); Union(other.Max);
    }
    public static BoundingBox Intersection(BoundingBox a, BoundingBox b)
    {
      if (!a.IsValid || !b.IsValid) return Empty;
      var r = new BoundingBox(new Point3d(Math.Max(a.Min.X, b.Min.X), Math.Max(a.Min.Y, b.Min.Y), Math.Max(a.Min.Z, b.Min.Z)),
                              new Point3d(Math.Min(a.Max.X, b.Max.X), Math.Min(a.Max.Y, b.Max.Y), Math.Min(a.Max.Z, b.Max.Z)));
      return r.IsValid ? r : Empty;
    }
    public bool Contains(Point3d point) => IsValid && point.X >= Min.X && point.X <= Max.X && point.Y >= Min.Y && point.Y <= Max.Y && point.Z >= Min.Z && point.Z <= Max.Z;
    public bool Contains(BoundingBox box) => box.IsValid && Contains(box.Min) && Contains(box.Max);
    /// <summary>Eight corners: bottom (z = min) counter-clockwise from Min, then the top ones.</summary>
    public Point3d[] GetCorners() => new[]
    {
      new Point3d(Min.X, Min.Y, Min.Z), new Point3d(Max.X, Min.Y, Min.Z), new Point3d(Max.X, Max.Y, Min.Z), new Point3d(Min.X, Max.Y, Min.Z),
      new Point3d(Min.X, Min.Y, Max.Z), new Point3d(Max.X, Min.Y, Max.Z), new Point3d(Max.X, Max.Y, Max.Z), new Point3d(Min.X, Max.Y, Max.Z),
    };
    public bool Transform(Transform xform) { if (!IsValid) return false; this = new BoundingBox(GetCorners().Select(c => xform * c)); return true; }
    public override string ToString() => $"{Min} - {Max}";
  }

  public struct Line
  {
    public Line(Point3d from, Point3d to) { From = from; To = to; }
    public Point3d From { get; set; }
    public Point3d To { get; set; }
    public static Line Unset => new(Point3d.Unset, Point3d.Unset);
    public bool IsValid => From.IsValid && To.IsValid && From != To;
    public NurbsCurve ToNurbsCurve() => IsValid ? NurbsCurve.CreatePolyline(new[] { From, To }) : null;
  }

  public struct Circle
  {
    public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.XAxis, Vector3d.YAxis), radius) { }
    public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
    public Plane Plane { get; set; }
    public double Radius { get; set; }
    public bool IsValid => Radius > 0 && Plane.IsValid;
    /// <summary>Exact rational quadratic representation (9 control points, 4 spans).</summary>
    public NurbsCurve ToNurbsCurve()
    {
      if (!IsValid) return null;
      var c = new NurbsCurve(2);
      double w = Math.Sqrt(0.5), r = Radius;
      int[,] uv = { { 1, 0 }, { 1, 1 }, { 0, 1 }, { -1, 1 }, { -1, 0 }, { -1, -1 }, { 0, -1 }, { 1, -1 }, { 1, 0 } };
      for (int i = 0; i < 9; i++) c.AddPoint(Plane.PointAt(r * uv[i, 0], r * uv[i, 1]), i % 2 == 1 ? w : 1);
      double h = Math.PI / 2;
      c.KnotList.AddRange(new[] { 0, 0, 0, h, h, 2 * h, 2 * h, 3 * h, 3 * h, 4 * h, 4 * h, 4 * h });
      return c;
    }
  }

  public struct Rectangle3d
  {
    public Rectangle3d(Plane plane, double width, double height) { Plane = plane; X = new Interval(0, width); Y = new Interval(0, height); }
    public Rectangle3d(Plane plane, Interval width, Interval height) { Plane = plane; X = width; Y = height; }
    public Rectangle3d(Plane plane, Point3d cornerA, Point3d cornerB)
    {
      Plane = plane;
      plane.RemapToPlaneSpace(cornerA, out var a); plane.RemapToPlaneSpace(cornerB, out var b);
      X = new Interval(a.X, b.X); Y = new Interval(a.Y, b.Y);
    }
    public Plane Plane { get; set; }
    public Interval X { get; set; }
    public Interval Y { get; set; }
    public Point3d Corner(int index) => index switch
    {
      0 => Plane.PointAt(X.T0, Y.T0), 1 => Plane.PointAt(X.T1, Y.T0), 2 => Plane.PointAt(X.T1, Y.T1), _ => Plane.PointAt(X.T0, Y.T1),
    };
    public BoundingBox BoundingBox => new(Enumerable.Range(0, 4).Select(Corner));
    public Polyline ToPolyline() => new(new[] { Corner(0), Corner(1), Corner(2), Corner(3), Corner(0) });
    public NurbsCurve ToNurbsCurve() => NurbsCurve.CreatePolyline(ToPolyline());
  }

  public class Polyline : Point3dList
  {
    public Polyline(IEnumerable<Point3d> collection) : base(collection) { }
    public PolylineCurve ToPolylineCurve() => new(this);
  }

  public enum CurveEnd { Start = 1, End = 2 }

  public enum TextJustification
  {
    Left = 1, Center = 2, Right = 4, Bottom = 65536, Middle = 131072, Top = 262144,
    BottomLeft = Bottom | Left, BottomCenter = Bottom | Center, BottomRight = Bottom | Right,
    MiddleLeft = Middle | Left, MiddleCenter = Middle | Center, MiddleRight = Middle | Right,
    TopLeft = Top | Left, TopCenter = Top | Center, TopRight = Top | Right,
  }

  public enum DefinedViewportProjection { Top = 1, Front = 5, Perspective = 7 }

  /// <summary>Base of all geometry; bounding boxes and transforms work from each kind's defining points.</summary>
  [JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
  [JsonDerivedType(typeof(LineCurve), "LineCurve"), JsonDerivedType(typeof(PolylineCurve), "PolylineCurve"), JsonDerivedType(typeof(NurbsCurve), "NurbsCurve")]
  [JsonDerivedType(typeof(TextEntity), "TextEntity"), JsonDerivedType(typeof(TextDot), "TextDot"), JsonDerivedType(typeof(Hatch), "Hatch")]
  [JsonDerivedType(typeof(DetailView), "DetailView"), JsonDerivedType(typeof(InstanceReferenceGeometry), "InstanceReference")]
  [JsonDerivedType(typeof(NurbsSurface), "NurbsSurface"), JsonDerivedType(typeof(PlaneSurface), "PlaneSurface")]
  public abstract class GeometryBase : CommonObject
  {
    public virtual ObjectType ObjectType => ObjectType.None;
    internal abstract IEnumerable<Point3d> DefiningPoints();
    internal abstract void ApplyTransform(Transform xform);
    public virtual GeometryBase Duplicate() => FileIO.Json.Clone(this);
    /// <summary>
    /// The box is the box of the defining points (control points, corners, text-box corners) and
    /// ignores the accurate flag. RhinoCommon computes a box of the geometry itself, which can be
    /// tighter than its control points.
    /// </summary>
    public virtual BoundingBox GetBoundingBox(bool accurate) => new(DefiningPoints());
    public BoundingBox GetBoundingBox(Transform xform) { var b = GetBoundingBox(true); b.Transform(xform); return b; }
    /// <summary>Box in the coordinates of <paramref name="plane"/>.</summary>
    public BoundingBox GetBoundingBox(Plane plane)
    {
      var world = GetBoundingBox(true);
      if (!world.IsValid) return BoundingBox.Empty;
      return new BoundingBox(BoxPoints().Select(p => { plane.RemapToPlaneSpace(p, out var q); return q; }));
    }
    internal virtual IEnumerable<Point3d> BoxPoints() => GetBoundingBox(true).GetCorners();
    public bool Transform(Transform xform) { ApplyTransform(xform); return true; }
    public override bool IsValid => DefiningPoints().All(p => p.IsValid);
  }

  [JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
  [JsonDerivedType(typeof(LineCurve), "LineCurve"), JsonDerivedType(typeof(PolylineCurve), "PolylineCurve"), JsonDerivedType(typeof(NurbsCurve), "NurbsCurve")]
  public abstract class Curve : GeometryBase
  {
    public override ObjectType ObjectType => ObjectType.Curve;
    /// <summary>Polyline through the curve (exact for lines and polylines, finely sampled otherwise).</summary>
    internal abstract Point3d[] Sample();
    internal static double PolyLength(IList<Point3d> pts) { double l = 0; for (int i = 1; i < pts.Count; i++) l += pts[i].DistanceTo(pts[i - 1]); return l; }
    /// <summary>
    /// The length is the sum of the straight segments between sampled points. It is exact only for
    /// lines and polylines; for a degree-2 or higher NURBS it comes from 256 samples per span,
    /// while RhinoCommon integrates the true arc length.
    /// </summary>
    public double GetLength() => PolyLength(Sample());
    public virtual int SpanCount => Math.Max(1, Sample().Length - 1);
    public Point3d PointAtStart => Sample()[0];
    public bool IsClosed { get { var s = Sample(); return s.Length > 2 && s[0].DistanceTo(s[^1]) < 1e-9; } }
    public Curve DuplicateCurve() => (Curve)Duplicate();
    /// <summary>
    /// With accurate set, curved NURBS boxes come from the sampled polyline and may fall slightly
    /// short of the true extremes between samples. Otherwise the control points are used.
    /// RhinoCommon gives a tight box of the curve in the accurate case.
    /// </summary>
    public override BoundingBox GetBoundingBox(bool accurate) => new(accurate ? Sample() : DefiningPoints());

    /// <summary>
    /// Extends the curve along the tangent at <paramref name="side"/> to the nearest crossing with the given curves
    /// (in the curve's XY projection). Returns null when nothing is hit.
    /// </summary>
    public Curve ExtendByLine(CurveEnd side, IEnumerable<GeometryBase> geometry)
    {
      var pts = Sample().ToList();
      if (pts.Count < 2) return null;
      // Only Curve objects are used as targets; surfaces, breps and any other geometry in the list
      // are ignored, and crossings are found in the XY projection only. RhinoCommon's ExtendByLine
      // accepts curves, surfaces and breps and intersects the extension with them in 3D.
      var targets = (geometry ?? Enumerable.Empty<GeometryBase>()).OfType<Curve>().Select(c => c.Sample()).ToList();
      bool changed = false;
      foreach (var end in new[] { CurveEnd.End, CurveEnd.Start })
      {
        if ((side & end) == 0) continue;
        Point3d tip = end == CurveEnd.End ? pts[^1] : pts[0];
        Point3d prev = end == CurveEnd.End ? pts[^2] : pts[1];
        var dir = tip - prev;
        if (!dir.Unitize()) continue;
        double best = double.MaxValue;
        foreach (var t in targets)
          for (int i = 1; i < t.Length; i++)
          {
            // ray tip + s*dir against segment t[i-1] + u*(t[i]-t[i-1]) in XY
            var e = t[i] - t[i - 1];
            double den = dir.X * e.Y - dir.Y * e.X;
            if (Math.Abs(den) < 1e-12) continue;
            var w = t[i - 1] - tip;
            double s = (w.X * e.Y - w.Y * e.X) / den, u = (w.X * dir.Y - w.Y * dir.X) / den;
            if (s > 1e-9 && u >= -1e-9 && u <= 1 + 1e-9 && s < best) best = s;
          }
        if (best == double.MaxValue) continue;
        var hit = tip + dir * best;
        if (end == CurveEnd.End) pts.Add(hit); else pts.Insert(0, hit);
        changed = true;
      }
      if (!changed) return null;
      var result = this is LineCurve ? (Curve)new LineCurve(pts[0], pts[^1]) : new PolylineCurve(pts);
      result.CopyUserDataFrom(this);
      return result;
    }
  }

  public class LineCurve : Curve
  {
    [JsonConstructor] internal LineCurve() { }
    public LineCurve(Point3d from, Point3d to) { Line = new Line(from, to); }
    public LineCurve(Line line) { Line = line; }
    public Line Line { get; set; }
    internal override Point3d[] Sample() => new[] { Line.From, Line.To };
    internal override IEnumerable<Point3d> DefiningPoints() => Sample();
    internal override void ApplyTransform(Transform xform) => Line = new Line(xform * Line.From, xform * Line.To);
  }

  public class PolylineCurve : Curve
  {
    [JsonConstructor] internal PolylineCurve() { }
    public PolylineCurve(IEnumerable<Point3d> points) { Points = points.ToList(); }
    [JsonInclude] internal List<Point3d> Points { get; set; } = new();
    internal override Point3d[] Sample() => Points.ToArray();
    internal override IEnumerable<Point3d> DefiningPoints() => Points;
    internal override void ApplyTransform(Transform xform) { for (int i = 0; i < Points.Count; i++) Points[i] = xform * Points[i]; }
  }

  /// <summary>Rational B-spline curve evaluated with de Boor's algorithm.</summary>
  public class NurbsCurve : Curve
  {
    [JsonConstructor] internal NurbsCurve() { }
    public NurbsCurve(int degree) { Degree = degree; }
    [JsonInclude] public int Degree { get; internal set; } = 1;
    [JsonInclude] internal List<Point3d> ControlPoints { get => _points.Points; set { _points.Points.Clear(); _points.Points.AddRange(value); } }
    [JsonInclude] internal List<double> ControlWeights { get => _points.Weights; set { _points.Weights.Clear(); _points.Weights.AddRange(value); } }
    [JsonInclude] internal List<double> KnotList { get; set; } = new();
    readonly NurbsCurvePointList _points = new();
    public NurbsCurvePointList Points => _points;
    internal void AddPoint(Point3d p, double w) { _points.Points.Add(p); _points.Weights.Add(w); }

    /// <summary>Degree-1 curve through the points (clamped, chord-length knots).</summary>
    public static NurbsCurve CreatePolyline(IEnumerable<Point3d> points)
    {
      var c = new NurbsCurve(1);
      foreach (var p in points) c.AddPoint(p, 1);
      double t = 0;
      c.KnotList.Add(0);
      for (int i = 0; i < c.Points.Count; i++) { if (i > 0) t += Math.Max(1e-12, c.Points[i].DistanceTo(c.Points[i - 1])); c.KnotList.Add(t); }
      c.KnotList.Add(t);
      return c;
    }

    /// <summary>Full clamped knot vector (points + degree + 1 values).</summary>
    double[] FullKnots() => KnotList.ToArray();
    public Interval Domain => KnotList.Count > Points.Count ? new Interval(KnotList[Degree], KnotList[Points.Count]) : new Interval(0, 0);

    public Point3d PointAt(double t)
    {
      var U = FullKnots(); int p = Degree, n = Points.Count;
      int k = p;
      while (k < n - 1 && t >= U[k + 1]) k++;
      var d = new (double x, double y, double z, double w)[p + 1];
      for (int j = 0; j <= p; j++) { var P = Points[k - p + j]; double w = Points.GetWeight(k - p + j); d[j] = (P.X * w, P.Y * w, P.Z * w, w); }
      for (int r = 1; r <= p; r++)
        for (int j = p; j >= r; j--)
        {
          int i = k - p + j; double den = U[i + p - r + 1] - U[i];
          double a = den == 0 ? 0 : (t - U[i]) / den;
          d[j] = ((1 - a) * d[j - 1].x + a * d[j].x, (1 - a) * d[j - 1].y + a * d[j].y, (1 - a) * d[j - 1].z + a * d[j].z, (1 - a) * d[j - 1].w + a * d[j].w);
        }
      return new Point3d(d[p].x / d[p].w, d[p].y / d[p].w, d[p].z / d[p].w);
    }

    public override int SpanCount { get { int c = 0; for (int i = Degree + 1; i <= Points.Count && i < KnotList.Count; i++) if (KnotList[i] > KnotList[i - 1]) c++; return Math.Max(1, c); } }

    /// <summary>
    /// A curve of degree 2 or more becomes 256 evenly spaced parameter samples per nonzero knot
    /// span, so length, box and closedness all rest on this approximation rather than on exact
    /// evaluation.
    /// </summary>
    internal override Point3d[] Sample()
    {
      if (Points.Count == 0) return Array.Empty<Point3d>();
      if (Degree == 1) return Points.ToArray();
      var dom = Domain; int steps = 256 * SpanCount;
      return Enumerable.Range(0, steps + 1).Select(i => PointAt(dom.T0 + dom.Length * i / steps)).ToArray();
    }
    internal override IEnumerable<Point3d> DefiningPoints() => Points;
    internal override void ApplyTransform(Transform xform) { for (int i = 0; i < Points.Count; i++) _points.Points[i] = xform * Points[i]; }
  }

  public abstract class Surface : GeometryBase
  {
    public override ObjectType ObjectType => ObjectType.Surface;
  }

  /// <summary>Bilinear surface through four corners.</summary>
  public class NurbsSurface : Surface
  {
    [JsonInclude] internal Point3d[] Corners { get; set; } = new Point3d[4];
    public static NurbsSurface CreateFromCorners(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4) =>
      new() { Corners = new[] { corner1, corner2, corner3, corner4 } };
    internal override IEnumerable<Point3d> DefiningPoints() => Corners;
    internal override void ApplyTransform(Transform xform) { for (int i = 0; i < Corners.Length; i++) Corners[i] = xform * Corners[i]; }
  }

  public class PlaneSurface : Surface
  {
    [JsonConstructor] internal PlaneSurface() { }
    public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents) { Plane = plane; XExtents = xExtents; YExtents = yExtents; }
    public Plane Plane { get; set; }
    public Interval XExtents { get; set; }
    public Interval YExtents { get; set; }
    internal override IEnumerable<Point3d> DefiningPoints() { var r = new Rectangle3d(Plane, XExtents, YExtents); return Enumerable.Range(0, 4).Select(r.Corner).ToArray(); }
    internal override void ApplyTransform(Transform xform) { var p = Plane; p.Transform(xform); Plane = p; }
  }

  public class TextDot : GeometryBase
  {
    [JsonConstructor] internal TextDot() { }
    public TextDot(string text, Point3d location) { Text = text; Point = location; }
    public string Text { get; set; }
    public Point3d Point { get; set; }
    public override ObjectType ObjectType => ObjectType.TextDot;
    internal override IEnumerable<Point3d> DefiningPoints() { yield return Point; }
    internal override void ApplyTransform(Transform xform) => Point = xform * Point;
  }

  public class Hatch : GeometryBase
  {
    public Plane Plane { get; set; } = Plane.WorldXY;
    public int PatternIndex { get; set; }
    public double PatternScale { get; set; } = 1;
    public double PatternRotation { get; set; }
    public Curve OuterLoop { get; set; }
    public List<Curve> InnerLoops { get; set; } = new();
    public override ObjectType ObjectType => ObjectType.Hatch;
    public static Hatch Create(Plane hatchPlane, Curve outerLoop, IEnumerable<Curve> innerLoops, int hatchPatternIndex, double rotationRadians, double scale)
    {
      if (outerLoop == null || !outerLoop.IsClosed) return null;
      return new Hatch
      {
        Plane = hatchPlane, OuterLoop = outerLoop.DuplicateCurve(), InnerLoops = innerLoops?.Select(c => c.DuplicateCurve()).ToList() ?? new(),
        PatternIndex = hatchPatternIndex, PatternRotation = rotationRadians, PatternScale = scale,
      };
    }
    internal override IEnumerable<Point3d> DefiningPoints() => OuterLoop?.Sample() ?? Enumerable.Empty<Point3d>();
    internal override void ApplyTransform(Transform xform)
    {
      var p = Plane; p.Transform(xform); Plane = p;
      OuterLoop?.Transform(xform);
      foreach (var c in InnerLoops) c.Transform(xform);
    }
  }

  /// <summary>Reference to an instance definition placed with a transform.</summary>
  public class InstanceReferenceGeometry : GeometryBase
  {
    [JsonConstructor] internal InstanceReferenceGeometry() { }
    public InstanceReferenceGeometry(Guid instanceDefinitionId, Transform transform) { ParentIdefId = instanceDefinitionId; Xform = transform; }
    [JsonInclude] public Guid ParentIdefId { get; internal set; }
    [JsonInclude] public Transform Xform { get; internal set; } = Geometry.Transform.Identity;
    public override ObjectType ObjectType => ObjectType.InstanceReference;
    /// <summary>Set when the reference lives in a document or file: yields the definition's geometry.</summary>
    [JsonIgnore] internal Func<Guid, IEnumerable<GeometryBase>> Resolver { get; set; }
    internal override IEnumerable<Point3d> DefiningPoints()
    {
      var content = Resolver?.Invoke(ParentIdefId);
      // With no resolver, or if the resolver gives null, the reference's box shrinks to the single
      // transformed origin point. RhinoCommon always measures the definition's geometry placed by
      // the transform.
      if (content == null) return new[] { Xform * Point3d.Origin };
      var box = BoundingBox.Empty;
      foreach (var g in content) box.Union(g.GetBoundingBox(Xform));
      return box.IsValid ? box.GetCorners() : new[] { Xform * Point3d.Origin };
    }
    internal override void ApplyTransform(Transform xform) => Xform = xform * Xform;
    public override GeometryBase Duplicate() { var d = (InstanceReferenceGeometry)base.Duplicate(); d.Resolver = Resolver; return d; }
  }

  /// <summary>Detail (viewport window) on a layout: a page-space rectangle showing model space at a scale.</summary>
  public class DetailView : GeometryBase
  {
    public Point3d Corner0 { get; set; }
    public Point3d Corner1 { get; set; }
    public bool IsParallelProjection { get; set; } = true;
    public bool IsProjectionLocked { get; set; }
    /// <summary>Page length (page units) per model length (model units).</summary>
    [JsonInclude] public double PageToModelRatio { get; internal set; } = 1;
    [JsonInclude] internal Display.ViewportData Viewport { get; set; } = new();
    [JsonIgnore] internal RhinoDoc Doc { get; set; }
    public override ObjectType ObjectType => ObjectType.Detail;

    public bool SetScale(double modelLength, UnitSystem modelUnits, double pageLength, UnitSystem pageUnits)
    {
      if (modelLength <= 0 || pageLength <= 0) return false;
      var docModel = Doc?.ModelUnitSystem ?? modelUnits;
      var docPage = Doc?.PageUnitSystem ?? pageUnits;
      PageToModelRatio = pageLength * RhinoMath.UnitScale(pageUnits, docPage) / (modelLength * RhinoMath.UnitScale(modelUnits, docModel));
      return true;
    }
    internal override IEnumerable<Point3d> DefiningPoints() => new[] { Corner0, Corner1 };
    internal override void ApplyTransform(Transform xform) { Corner0 = xform * Corner0; Corner1 = xform * Corner1; }
    public override GeometryBase Duplicate() { var d = (DetailView)base.Duplicate(); d.Doc = Doc; return d; }
  }

  public abstract class AnnotationBase : GeometryBase
  {
    public Plane Plane { get; set; } = Plane.WorldXY;
    public string RichText { get; set; } = "";
    /// <summary>Text without rich-text markup.</summary>
    [JsonIgnore]
    public string PlainText
    {
      get => ToPlain(RichText);
      set => RichText = value ?? "";
    }
    public double TextHeight { get; set; } = 1;
    public double DimensionScale { get; set; } = 1;
    public Guid DimensionStyleId { get; set; }
    public double FormatWidth { get; set; }
    public bool TextIsWrapped { get; set; }
    public TextHorizontalAlignment TextHorizontalAlignment { get; set; } = TextHorizontalAlignment.Left;
    public TextVerticalAlignment TextVerticalAlignment { get; set; } = TextVerticalAlignment.Top;
    Font _font;
    /// <summary>Font of the text (the style's font unless set here).</summary>
    public Font Font { get => _font ?? OverrideStyle?.Font ?? ParentStyle?.Font; set => _font = value; }
    public bool IsAllBold { get; set; }
    [JsonInclude] internal DimensionStyle OverrideStyle { get; set; }
    [JsonIgnore] internal DimensionStyle ParentStyle { get; set; }
    public override ObjectType ObjectType => ObjectType.Annotation;

    /// <summary>The style in effect; changing it (field overrides) changes this annotation's overrides.</summary>
    public DimensionStyle DimensionStyle => OverrideStyle ??= ParentStyle?.Duplicate() ?? new DimensionStyle { TextHeight = TextHeight };
    public bool HasPropertyOverrides => OverrideStyle != null && OverrideStyle.HasFieldOverrides;
    public DimensionStyle GetDimensionStyle(DimensionStyle parentDimStyle)
    {
      var s = (OverrideStyle ?? parentDimStyle ?? ParentStyle ?? new DimensionStyle()).Duplicate();
      return s;
    }
    public bool SetOverrideDimStyle(DimensionStyle OverrideStyle)
    {
      this.OverrideStyle = OverrideStyle?.Duplicate();
      if (OverrideStyle != null)
      {
        if (OverrideStyle.IsFieldOverriden(DimensionStyle.Field.TextHeight)) TextHeight = OverrideStyle.TextHeight;
        if (OverrideStyle.IsFieldOverriden(DimensionStyle.Field.MeasurementScale) || OverrideStyle.IsFieldOverriden(DimensionStyle.Field.DimensionScale)) DimensionScale = OverrideStyle.DimensionScale;
        if (OverrideStyle.IsFieldOverriden(DimensionStyle.Field.TextHorizontalAlignment)) TextHorizontalAlignment = OverrideStyle.TextHorizontalAlignment;
      }
      return true;
    }
    public override GeometryBase Duplicate() { var d = (AnnotationBase)base.Duplicate(); d.ParentStyle = ParentStyle; return d; }
    public virtual bool SetBold(bool set_on) { IsAllBold = set_on; return true; }

    internal static string ToPlain(string rich)
    {
      if (string.IsNullOrEmpty(rich) || !rich.TrimStart().StartsWith("{\\rtf")) return rich ?? "";
      var s = System.Text.RegularExpressions.Regex.Replace(rich, @"\\par[d]?\b ?", "\n");
      s = System.Text.RegularExpressions.Regex.Replace(s, @"\{\\fonttbl.*?\}\}", "");
      s = System.Text.RegularExpressions.Regex.Replace(s, @"\\[a-zA-Z]+-?\d* ?", "");
      return s.Replace("{", "").Replace("}", "").Trim('\n');
    }

    /// <summary>Text box in plane coordinates: width = height x characters, one height per line (no font engine).</summary>
    internal (double x0, double y0, double x1, double y1) TextBox()
    {
      double h = TextHeight * DimensionScale;
      var lines = PlainText.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
      if (TextIsWrapped && FormatWidth > 0 && h > 0)
      {
        int perLine = Math.Max(1, (int)Math.Floor(FormatWidth * DimensionScale / h));
        lines = lines.SelectMany(l => Wrap(l, perLine)).ToList();
      }
      double w = lines.Max(l => l.Length) * h, ht = lines.Count * h;
      double x0 = TextHorizontalAlignment switch { TextHorizontalAlignment.Center => -w / 2, TextHorizontalAlignment.Right => -w, _ => 0 };
      double y0 = TextVerticalAlignment switch
      {
        TextVerticalAlignment.Top or TextVerticalAlignment.MiddleOfTop or TextVerticalAlignment.BottomOfTop => -ht,
        TextVerticalAlignment.Middle => -ht / 2,
        _ => 0,
      };
      return (x0, y0, x0 + w, y0 + ht);
    }
    static IEnumerable<string> Wrap(string line, int perLine)
    {
      if (line.Length <= perLine) { yield return line; yield break; }
      var cur = "";
      foreach (var word in line.Split(' '))
      {
        var next = cur.Length == 0 ? word : cur + " " + word;
        if (next.Length <= perLine) { cur = next; continue; }
        if (cur.Length > 0) yield return cur;
        cur = word;
        while (cur.Length > perLine) { yield return cur[..perLine]; cur = cur[perLine..]; }
      }
      if (cur.Length > 0) yield return cur;
    }
    internal override IEnumerable<Point3d> DefiningPoints()
    {
      var (x0, y0, x1, y1) = TextBox();
      return new[] { Plane.PointAt(x0, y0), Plane.PointAt(x1, y0), Plane.PointAt(x1, y1), Plane.PointAt(x0, y1) };
    }
    internal override IEnumerable<Point3d> BoxPoints() => DefiningPoints();
    internal override void ApplyTransform(Transform xform)
    {
      var p = Plane; var o = xform * p.Origin; double s = (xform * (p.Origin + p.XAxis) - o).Length;
      p.Transform(xform); Plane = p;
      if (s > 0 && Math.Abs(s - 1) > 1e-12) TextHeight *= s;
    }
  }

  public class TextEntity : AnnotationBase
  {
    [JsonIgnore]
    public TextJustification Justification
    {
      get => (TextHorizontalAlignment switch { TextHorizontalAlignment.Center => TextJustification.Center, TextHorizontalAlignment.Right => TextJustification.Right, _ => TextJustification.Left })
           | (TextVerticalAlignment switch { TextVerticalAlignment.Top => TextJustification.Top, TextVerticalAlignment.Middle => TextJustification.Middle, _ => TextJustification.Bottom });
      set
      {
        if ((value & TextJustification.Center) != 0) TextHorizontalAlignment = TextHorizontalAlignment.Center;
        else if ((value & TextJustification.Right) != 0) TextHorizontalAlignment = TextHorizontalAlignment.Right;
        else if ((value & TextJustification.Left) != 0) TextHorizontalAlignment = TextHorizontalAlignment.Left;
        if ((value & TextJustification.Top) != 0) TextVerticalAlignment = TextVerticalAlignment.Top;
        else if ((value & TextJustification.Middle) != 0) TextVerticalAlignment = TextVerticalAlignment.Middle;
        else if ((value & TextJustification.Bottom) != 0) TextVerticalAlignment = TextVerticalAlignment.Bottom;
      }
    }

    public static TextEntity Create(string text, Plane plane, DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians)
    {
      var t = new TextEntity { ParentStyle = style, Plane = plane, RichText = text ?? "", TextIsWrapped = wrapped, FormatWidth = rectWidth };
      if (style != null)
      {
        t.TextHeight = style.TextHeight; t.DimensionScale = style.DimensionScale; t.DimensionStyleId = style.Id;
        t.TextHorizontalAlignment = style.TextHorizontalAlignment; t.TextVerticalAlignment = style.TextVerticalAlignment;
      }
      if (rotationRadians != 0) { var p = t.Plane; p.Rotate(rotationRadians, p.ZAxis); t.Plane = p; }
      return t;
    }
    public static TextEntity CreateWithRichText(string richTextString, Plane plane, DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians) =>
      Create(richTextString, plane, style, wrapped, rectWidth, rotationRadians);
  }
}
