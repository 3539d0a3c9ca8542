/*
 * Helpers for a binary geometry cache. Text is written as an Int32 byte count followed by UTF-8
 * bytes, and points as three Singles. Readers throw on counts outside the limits, short reads,
 * invalid UTF-8 and non-finite coordinates.
 */
using System;
using System.IO;
using System.Text;

namespace DungeonGuide {
  /// <summary>Owns the versioned, bounded binary geometry contract and row-stable readers.</summary>
  internal static class GeometryCacheFormat {
    internal const int Version=1, MaxNodes=250000, MaxEdges=4000000, MaxFloors=4096, MaxBytes=64*1024*1024;

    internal static void WriteText(BinaryWriter writer,string value) {
      byte[] bytes=Encoding.UTF8.GetBytes(value??"");
      // The length is checked before anything is written, so a rejected string leaves no partial
      // record.
      Count(bytes.Length,MaxFloors);
      writer.Write(bytes.Length); writer.Write(bytes);
    }
    internal static string ReadText(BinaryReader reader) {
      int count=Count(reader.ReadInt32(),MaxFloors);
      byte[] bytes=reader.ReadBytes(count);
      // ReadBytes returns fewer bytes at the end of the stream, and this turns that into an
      // exception.
      if (bytes.Length!=count) throw new EndOfStreamException("Incomplete geometry cache text.");
      // throwOnInvalidBytes makes malformed UTF-8 throw instead of being replaced.
      return new UTF8Encoding(false,true).GetString(bytes);
    }
    internal static int Count(int count,int limit) {
      if (count<0 || count>limit) throw new InvalidDataException("Geometry cache count exceeds its supported limits.");
      return count;
    }
    internal static void WritePoint(BinaryWriter writer,Point point) { writer.Write(point.x);writer.Write(point.y);writer.Write(point.z); }
    internal static Point ReadPoint(BinaryReader reader) { return new Point(Finite(reader.ReadSingle()),Finite(reader.ReadSingle()),Finite(reader.ReadSingle())); }
    internal static float Finite(float value) {
      if (float.IsNaN(value) || float.IsInfinity(value)) throw new InvalidDataException("Geometry cache contains non-finite coordinates.");
      return value;
    }
    internal static int Node(int node,int count) {
      // Valid indexes run from 0 to count minus 1.
      if (node<0 || node>=count) throw new InvalidDataException("Geometry cache contains an invalid node reference.");
      return node;
    }
  }
}
