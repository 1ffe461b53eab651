// Stand-in MongoDB server for the monitoring module: no MongoDB can be had on these machines, so this small
// server speaks the wire protocol on 127.0.0.1, keeps every collection in memory and queries it with mingo.
// It answers only what the C# driver sends for the module's calls; any other command answers ok: 0 with its name.
// Start: node server.js [port]  (or MONGO_PORT=port; 0 picks a free port). It prints the port it listens on.
"use strict";
const net = require("net");
const { BSON, Long } = require("bson");
const mingo = require("mingo");

const OP_REPLY = 1, OP_QUERY = 2004, OP_MSG = 2013;
const collections = new Map();
let nextRequestId = 1, nextConnectionId = 1;

function collection(db, name) {
  const key = `${db}.${name}`;
  if (!collections.has(key)) collections.set(key, []);
  return collections.get(key);
}

const isReplacement = update => !Array.isArray(update) && Object.keys(update).every(k => !k.startsWith("$"));
const cursorReply = (ns, batch) => ({ cursor: { id: Long.fromNumber(0), ns, firstBatch: batch }, ok: 1 });

const commands = {
  hello: (cmd, conn) => ({
    helloOk: true, ismaster: true, isWritablePrimary: true, maxBsonObjectSize: 16 * 1024 * 1024,
    maxMessageSizeBytes: 48000000, maxWriteBatchSize: 100000, localTime: new Date(), logicalSessionTimeoutMinutes: 30,
    connectionId: conn.id, minWireVersion: 0, maxWireVersion: 21, readOnly: false, ok: 1
  }),
  ping: () => ({ ok: 1 }),
  endSessions: () => ({ ok: 1 }),
  createIndexes: cmd => ({ numIndexesBefore: 1, numIndexesAfter: 1 + cmd.indexes.length, ok: 1 }),
  insert: (cmd, conn, db) => {
    const docs = collection(db, cmd.insert);
    const writeErrors = [];
    cmd.documents.forEach((doc, index) => {
      if (docs.some(d => mingo.find([d], { _id: doc._id }).hasNext()))
        writeErrors.push({ index, code: 11000, errmsg: `E11000 duplicate key error collection: ${db}.${cmd.insert} _id` });
      else docs.push(doc);
    });
    return { n: cmd.documents.length - writeErrors.length, ...(writeErrors.length ? { writeErrors } : {}), ok: 1 };
  },
  update: (cmd, conn, db) => {
    const docs = collection(db, cmd.update);
    let n = 0, nModified = 0;
    const upserted = [];
    cmd.updates.forEach(({ q, u, upsert }, index) => {
      if (!isReplacement(u)) throw new Error("only replacement updates are supported");
      const i = docs.findIndex(d => mingo.find([d], q).hasNext());
      if (i >= 0) {
        docs[i] = { _id: docs[i]._id, ...u };
        n++; nModified++;
      } else if (upsert) {
        const doc = { _id: u._id ?? q._id, ...u };
        docs.push(doc);
        upserted.push({ index, _id: doc._id });
        n++;
      }
    });
    return { n, nModified, ...(upserted.length ? { upserted } : {}), ok: 1 };
  },
  delete: (cmd, conn, db) => {
    const docs = collection(db, cmd.delete);
    let n = 0;
    for (const { q, limit } of cmd.deletes) {
      const matches = mingo.find(docs, q).all();
      for (const doc of limit === 1 ? matches.slice(0, 1) : matches) {
        docs.splice(docs.indexOf(doc), 1);
        n++;
      }
    }
    return { n, ok: 1 };
  },
  find: (cmd, conn, db) => {
    let cursor = mingo.find(collection(db, cmd.find), cmd.filter ?? {}, cmd.projection);
    if (cmd.sort) cursor = cursor.sort(cmd.sort);
    if (cmd.skip) cursor = cursor.skip(cmd.skip);
    if (cmd.limit) cursor = cursor.limit(Math.abs(cmd.limit));
    return cursorReply(`${db}.${cmd.find}`, cursor.all());
  },
  aggregate: (cmd, conn, db) =>
    cursorReply(`${db}.${cmd.aggregate}`, mingo.aggregate(collection(db, cmd.aggregate), cmd.pipeline)),
  count: (cmd, conn, db) => ({ n: mingo.find(collection(db, cmd.count), cmd.query ?? {}).count(), ok: 1 }),
  distinct: (cmd, conn, db) => ({
    values: mingo.aggregate(collection(db, cmd.distinct), [{ $match: cmd.query ?? {} }, { $group: { _id: `$${cmd.key}` } }])
      .map(g => g._id).filter(v => v !== undefined && v !== null),
    ok: 1
  }),
  getMore: (cmd, conn, db) => ({ cursor: { id: Long.fromNumber(0), ns: `${db}.${cmd.collection}`, nextBatch: [] }, ok: 1 }),
  killCursors: cmd => ({ cursorsKilled: cmd.cursors, ok: 1 })
};
commands.isMaster = commands.ismaster = commands.hello;

function run(body, conn) {
  const name = Object.keys(body)[0];
  const handler = commands[name];
  if (!handler) return { ok: 0, errmsg: `no such command: '${name}'`, code: 59, codeName: "CommandNotFound" };
  try {
    return handler(body, conn, body.$db);
  } catch (error) {
    return { ok: 0, errmsg: `${name}: ${error.message}`, code: 1, codeName: "InternalError" };
  }
}

function header(length, responseTo, opCode) {
  const buffer = Buffer.alloc(16);
  buffer.writeInt32LE(length, 0);
  buffer.writeInt32LE(nextRequestId++, 4);
  buffer.writeInt32LE(responseTo, 8);
  buffer.writeInt32LE(opCode, 12);
  return buffer;
}

function cstringEnd(buffer, offset) {
  return buffer.indexOf(0, offset);
}

// OP_MSG: flag bits, then sections: kind 0 is the command body, kind 1 a named sequence of documents.
function handleMsg(message, requestId, conn) {
  const flags = message.readUInt32LE(16);
  const end = flags & 1 ? message.length - 4 : message.length;
  let offset = 20, body = {};
  while (offset < end) {
    const kind = message[offset++];
    if (kind === 0) {
      const size = message.readInt32LE(offset);
      body = { ...BSON.deserialize(message.subarray(offset, offset + size)), ...body };
      offset += size;
    } else {
      const size = message.readInt32LE(offset);
      const nameEnd = cstringEnd(message, offset + 4);
      const identifier = message.toString("utf8", offset + 4, nameEnd);
      const docs = [];
      for (let at = nameEnd + 1; at < offset + size;) {
        const docSize = message.readInt32LE(at);
        docs.push(BSON.deserialize(message.subarray(at, at + docSize)));
        at += docSize;
      }
      body[identifier] = docs;
      offset += size;
    }
  }
  const reply = run(body, conn);
  if (flags & 2) return null; // moreToCome: the client wants no answer
  const payload = BSON.serialize(reply);
  const prefix = Buffer.alloc(5);
  return Buffer.concat([header(16 + 5 + payload.length, requestId, OP_MSG), prefix, payload]);
}

// Legacy OP_QUERY: only the first handshake uses it, answered with OP_REPLY.
function handleQuery(message, requestId, conn) {
  const nameEnd = cstringEnd(message, 20);
  const offset = nameEnd + 1 + 8;
  const size = message.readInt32LE(offset);
  const query = BSON.deserialize(message.subarray(offset, offset + size));
  const reply = run({ ...(query.$query ?? query), $db: message.toString("utf8", 20, nameEnd).split(".")[0] }, conn);
  const payload = BSON.serialize(reply);
  const fields = Buffer.alloc(20);
  fields.writeInt32LE(0, 0);
  fields.writeBigInt64LE(0n, 4);
  fields.writeInt32LE(0, 12);
  fields.writeInt32LE(1, 16);
  return Buffer.concat([header(16 + 20 + payload.length, requestId, OP_REPLY), fields, payload]);
}

const server = net.createServer(socket => {
  const conn = { id: nextConnectionId++ };
  let pending = Buffer.alloc(0);
  socket.on("data", chunk => {
    pending = Buffer.concat([pending, chunk]);
    while (pending.length >= 4 && pending.length >= pending.readInt32LE(0)) {
      const message = pending.subarray(0, pending.readInt32LE(0));
      pending = pending.subarray(message.length);
      const requestId = message.readInt32LE(4), opCode = message.readInt32LE(12);
      const answer = opCode === OP_MSG ? handleMsg(message, requestId, conn)
        : opCode === OP_QUERY ? handleQuery(message, requestId, conn) : null;
      if (answer) socket.write(answer);
    }
  });
  socket.on("error", () => socket.destroy());
});

server.listen(Number(process.argv[2] ?? process.env.MONGO_PORT ?? 27017), "127.0.0.1", () =>
  console.log(`mongo stand-in listening on 127.0.0.1:${server.address().port}`));
