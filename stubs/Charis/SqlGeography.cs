// Stand-in for Microsoft.SqlServer.Types.SqlGeography (its native spatial library runs on Windows
// only), written over NetTopologySuite. Coordinates are longitude (X) and latitude (Y), SRID 4326.
using System.Data.SqlTypes;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.IO;

namespace Microsoft.SqlServer.Types {
  public class SqlGeography {
    readonly Geometry geometry;

    SqlGeography(Geometry geometry) {
      this.geometry = geometry;
      geometry.SRID = 4326;
    }

    public static SqlGeography Parse(SqlString s) => new SqlGeography(new WKTReader().Read(s.Value));

    public SqlDouble Lat => geometry is Point point ? new SqlDouble(point.Y) : SqlDouble.Null;
    public SqlDouble Long => geometry is Point point ? new SqlDouble(point.X) : SqlDouble.Null;

    public SqlGeography MakeValid() => geometry.IsValid ? this : new SqlGeography(GeometryFixer.Fix(geometry));

    public SqlGeography EnvelopeCenter() {
      var envelope = geometry.EnvelopeInternal;
      // Planar centre of the longitude/latitude box here; SQL Server computes it on the ellipsoid,
      // so results can differ.
      return envelope.IsNull ? null : new SqlGeography(geometry.Factory.CreatePoint(envelope.Centre));
    }

    public override string ToString() => new WKTWriter().Write(geometry);
  }
}
