/*
 * Round-trips three bytes through GridFsRepository: it stores them, downloads the file by the
 * returned id, copies the download into memory and prints whether the bytes match.
 */
using System;
using System.IO;
using System.Linq;

namespace GridFS_ReadAsync_NotImplementedException {
    class Program {
        static void Main(string[] args) {

            var input = new byte[] { 1, 2, 3 };

            var stream = new MemoryStream(input);
            var repository = new GridFsRepository();

            // Store input
            var id = repository.Store(stream).Result;

            // Retrieve output
            var download = repository.Get(id).Result;
            byte[] output;
            using (var dlCopy = new MemoryStream()) {
                // Wait blocks until the copy ends, so ToArray sees the full download.
                download.CopyToAsync(dlCopy).Wait();
                output = dlCopy.ToArray();
            }
            Console.WriteLine("Result equals input: " + output.SequenceEqual(input));
        }
    }
}
