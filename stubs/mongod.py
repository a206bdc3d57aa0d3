#!/usr/bin/python3
# Stand-in for MongoDB on localhost:27017: keeps collections in memory.
import socketserver, struct, bson

db, indexes = {}, {}


def cursor(ns, docs):
    return {'cursor': {'id': 0, 'ns': ns, 'firstBatch': docs}, 'ok': 1}


def run(c):
    op, name = next(iter(c.items()))
    ns = '%s.%s' % (c.get('$db'), name)
    if op == 'insert':
        db.setdefault(ns, []).extend(c['documents'])
        return {'n': len(c['documents']), 'ok': 1}
    if op == 'find':
        docs = [d for d in db.get(ns, []) if all(d.get(k) == v['$eq'] for k, v in c.get('filter', {}).items())]
        docs.sort(key=lambda d: [d[k] for k in c.get('sort', {})])
        return cursor(ns, docs[:c.get('limit') or None])
    if op == 'createIndexes':
        indexes.setdefault(ns, []).extend(c['indexes'])
    if op == 'listIndexes':
        return cursor(ns, indexes.get(ns, []))
    return {'maxWireVersion': 21, 'ok': 1}


class Handler(socketserver.StreamRequestHandler):
    def handle(self):
        while header := self.rfile.read(16):
            length, request_id, _, op = struct.unpack('<4i', header)
            b = self.rfile.read(length - 16)
            if op == 2004:
                # OP_QUERY: flags, cstring, skip, count, command; answered with OP_REPLY
                reply = struct.pack('<iqii', 0, 0, 0, 1) + bson.encode(run(bson.decode_all(b[b.index(0, 4) + 9:])[0]))
                op = 1
            else:
                # OP_MSG: flagBits, sections: 0 the command, 1 size, cstring name, documents
                i, sections = 4, {}
                while i < len(b):
                    end = i + 1 + struct.unpack_from('<i', b, i + 1)[0]
                    if b[i]:
                        j = b.index(0, i + 5)
                        sections[b[i + 5:j].decode()] = bson.decode_all(b[j + 1:end])
                    else:
                        c = bson.decode(b[i + 1:end])
                    i = end
                c.update(sections)
                reply = struct.pack('<ib', 0, 0) + bson.encode(run(c))
            self.wfile.write(struct.pack('<4i', 16 + len(reply), 0, request_id, op) + reply)


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('localhost', 27017), Handler).serve_forever()
