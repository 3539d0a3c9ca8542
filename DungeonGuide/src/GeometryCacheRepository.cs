/*
 * Stores scanned geometry in files named by a 64-character lowercase hex key, each holding a
 * payload followed by its 32-byte SHA-256. Load checks the format header, verifies the checksum
 * and parses, returning null when the file is missing or a ".stale" marker sits beside it. Before
 * Save or Invalidate touches an existing file, that file must validate. Failures are copied aside
 * and marked stale, or, when unsupported, oversized or uncopyable, their key joins an in-memory
 * protected set that blocks further writes for this instance's lifetime. Writes go to a unique
 * temporary file that then replaces the target, keeping a ".bak".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace DungeonGuide
{
    /// <summary>
    /// Runs queued work one item at a time by chaining each job onto the task of the one before it.
    /// </summary>
    internal sealed class GeometryCacheWorker
    {
        Task _tail = Task.CompletedTask;
        public Task<T> Enqueue<T>(Func<T> work)
        {
            // Reading the previous task's Exception marks its failure as observed, so one failed
            // job neither stops the chain nor goes unobserved; this job's own failure surfaces on
            // the task returned to its caller.
            var result = _tail.ContinueWith(previous => { if (previous.IsFaulted) _ = previous.Exception; return work(); },
                CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            _tail = result;
            return result;
        }
    }

    // Checksummed v1 files are generated caches, never source of truth. Corrupt or
    // unsupported files are preserved and neither loaded nor replaced.
    internal sealed class GeometryCacheRepository
    {
        readonly string _directory;
        /// <summary>
        /// Keys are added here and never removed, so protection lasts until the repository object
        /// is discarded.
        /// </summary>
        readonly HashSet<string> _protected = new HashSet<string>(StringComparer.Ordinal);
        public GeometryCacheRepository(string directory) { _directory = directory; }

        public CachedGeometry Load(string key, CancellationToken cancellation)
        {
            string path = PathFor(key);
            if (!File.Exists(path)) return null;
            try
            {
                EnsureKnownFormat(path);
                using (var raw = new MemoryStream(ReadPayload(path)))
                {
                    var geometry = GeometryCacheReader.Read(raw, key, cancellation);
                    // The file is fully parsed before the marker check, so a stale file still
                    // raises parse or checksum errors.
                    return File.Exists(path + ".stale") ? null : geometry;
                }
            }
            catch (Exception error) when (!(error is OperationCanceledException))
            { PreserveUnreadable(key, path, error); throw; }
        }

        public bool Save(string key, byte[] payload, CancellationToken cancellation = default)
        {
            cancellation.ThrowIfCancellationRequested();
            if (_protected.Contains(key)) return false;
            GeometryCacheFormat.Count(payload.Length, GeometryCacheFormat.MaxBytes);
            string path = PathFor(key);
            // If an unreadable file was copied aside, CanReplace returns true and the save
            // overwrites it; only a protected key stops the save.
            if (File.Exists(path) && !CanReplace(key, path)) return false;
            Directory.CreateDirectory(_directory);
            string temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            { WriteTemporary(temporary, payload); cancellation.ThrowIfCancellationRequested(); PublishTemporary(temporary, path); File.Delete(path + ".stale"); return true; }
            finally { if (File.Exists(temporary)) File.Delete(temporary); }
        }

        bool CanReplace(string key, string path)
        {
            try { EnsureKnownFormat(path); ReadPayload(path); return true; }
            catch (Exception error) { PreserveUnreadable(key, path, error); return !_protected.Contains(key); }
        }

        static void EnsureKnownFormat(string path)
        {
            using (var file = File.OpenRead(path))
            using (var reader = new BinaryReader(file))
                if (GeometryCacheFormat.ReadText(reader) != "ValheimDungeonGeometry" || reader.ReadInt32() > GeometryCacheFormat.Version)
                    throw new NotSupportedException("The existing geometry cache requires a different or newer format.");
        }

        static void WriteTemporary(string temporary, byte[] payload)
        {
            using (var file = File.Create(temporary)) using (var checksum = SHA256.Create())
            { file.Write(payload, 0, payload.Length); byte[] hash = checksum.ComputeHash(payload); file.Write(hash, 0, hash.Length); file.Flush(); }
        }

        static void PublishTemporary(string temporary, string path)
        {
            // File.Replace keeps the previous file as ".bak"; File.Move is used only when there is
            // no file to replace.
            if (File.Exists(path)) File.Replace(temporary, path, path + ".bak");
            else File.Move(temporary, path);
        }

        // Changed scans atomically replace the file. Preserve everything that fails
        // validation, even an unreadable placeholder that lacks exact identity proof.
        public void Invalidate(string key)
        {
            if (_protected.Contains(key)) return;
            string path = PathFor(key);
            // A file that fails validation is still marked stale by the end, either here or inside
            // PreserveUnreadable, unless its key became protected.
            if (File.Exists(path) && !CanReplace(key, path)) return;
            MarkStale(path);
        }

        void PreserveUnreadable(string key, string path, Exception error)
        {
            // Newer or foreign formats are neither copied nor marked stale; the key is simply
            // protected.
            if (error is NotSupportedException) { _protected.Add(key); return; }
            try
            {
                // Uses the same size ceiling as ReadPayload, so oversized files are protected
                // rather than copied.
                if (new FileInfo(path).Length > GeometryCacheFormat.MaxBytes + 32L) { _protected.Add(key); return; }
                string preserved = path + ".invalid." + Guid.NewGuid().ToString("N");
                File.Copy(path, preserved);
                MarkStale(path);
            }
            catch (Exception) { _protected.Add(key); }
        }

        void MarkStale(string path)
        {
            Directory.CreateDirectory(_directory);
            File.WriteAllText(path + ".stale", "Geometry changed; awaiting a replacement scan.");
        }

        static byte[] ReadPayload(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                long size = stream.Length;
                // The 32 bytes are the SHA-256 trailer; for example, a 1,000-byte file yields a
                // 968-byte payload checked against its last 32 bytes.
                if (size < 32 || size > GeometryCacheFormat.MaxBytes + 32L) throw new InvalidDataException("Geometry cache file size is invalid.");
                using (var reader = new BinaryReader(stream))
                {
                    var content = reader.ReadBytes((int)size);
                    // A shorter read means the file changed or was truncated while it was being
                    // read.
                    if (content.Length != size) throw new EndOfStreamException("Incomplete geometry cache payload.");
                    var payload = new byte[content.Length - 32];
                    Array.Copy(content, payload, payload.Length);
                    using (var checksum = SHA256.Create())
                        if (!checksum.ComputeHash(payload).SequenceEqual(content.Skip(payload.Length)))
                            throw new InvalidDataException("Geometry cache checksum failed; preserve the existing file.");
                    return payload;
                }
            }
        }
        string PathFor(string key)
        {
            // Exactly 64 lowercase hex characters are required, so a key can only name a file
            // directly inside the cache directory; uppercase digests are rejected.
            if (key == null || key.Length != 64 || key.Any(c => !IsLowerHex(c)))
                throw new ArgumentException("Geometry cache keys must be lowercase SHA-256 digests.", "key");
            return Path.Combine(_directory, key + ".geometry");
        }
        static bool IsLowerHex(char value) { return value >= '0' && value <= '9' || value >= 'a' && value <= 'f'; }
    }
}
