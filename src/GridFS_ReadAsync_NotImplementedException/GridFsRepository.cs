/*
 * Stores streams as files in a GridFS bucket of the "gridfstest" database and reads them back.
 * Store uploads under a random name and returns the new file's ObjectId, which Get takes to open a
 * download stream.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.GridFS;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GridFS_ReadAsync_NotImplementedException {
    class GridFsRepository {

        private readonly IGridFSBucket _bucket;
        public GridFsRepository() {
            var client = new MongoClient();
            var db = client.GetDatabase("gridfstest");
            _bucket = new GridFSBucket(db);
        }

        public async Task<ObjectId> Store(Stream stream) {
            // The name is random, so the returned id is the only handle callers get for finding
            // the file again.
            var filename = Path.GetRandomFileName();
            return await _bucket.UploadFromStreamAsync(filename, stream);
        }

        public async Task<Stream> Get(ObjectId id) {
            return await _bucket.OpenDownloadStreamAsync(id);
        }

    }
}
