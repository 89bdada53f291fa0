// Starts s3rver, the npm package that stands in for Amazon S3, on 127.0.0.1 with the bucket the
// app uses, and uploads the sample procedure documents of samples/<tipo>/ under
// desa/comun/procedimientos/<tipo>/ (desa is the S3 environment of @LOCAL).
// s3rver stores a request's body as it arrives, but the AWS SDK sends uploads over http as
// aws-chunked ("<hex size>;chunk-signature=…\r\n<data>\r\n" …, a zero-size chunk, then the
// checksum trailer lines), which a real bucket decodes. So, in front of s3rver, the body of a
// request whose x-amz-content-sha256 is STREAMING-… is decoded to its data alone.
// Usage: node s3.js <port> <data folder>
const S3rver = require('s3rver');
const fs = require('fs');
const path = require('path');
const { Transform } = require('stream');

const [port, directory] = process.argv.slice(2);
const bucket = 'app-storage-example';

function put(key, body) {
  const url = `http://127.0.0.1:${port}/${bucket}/${key.split('/').map(encodeURIComponent).join('/')}`;
  return fetch(url, { method: 'PUT', body }).then((response) => {
    if (!response.ok) throw new Error(`PUT ${key}: ${response.status}`);
  });
}

function decodeAwsChunked() {
  let pending = Buffer.alloc(0);
  let dataLeft = 0; // bytes of the current chunk still to pass on
  let headerFrom = 0; // 2 once a chunk's data is passed: its CRLF comes before the next size line
  let ended = false; // after the zero-size chunk only trailer lines come
  return new Transform({
    transform(chunk, encoding, callback) {
      pending = Buffer.concat([pending, chunk]);
      while (!ended && pending.length) {
        if (dataLeft > 0) {
          const data = pending.subarray(0, dataLeft);
          this.push(data);
          dataLeft -= data.length;
          pending = pending.subarray(data.length);
          headerFrom = 2;
          continue;
        }
        const eol = pending.indexOf('\r\n', headerFrom);
        if (eol < 0) break;
        dataLeft = parseInt(pending.toString('latin1', headerFrom, eol), 16);
        ended = dataLeft === 0;
        pending = pending.subarray(eol + 2);
      }
      callback();
    },
  });
}

const s3rver = new S3rver({ address: '127.0.0.1', port: Number(port), directory, silent: true, configureBuckets: [{ name: bucket }] });
s3rver.middleware.unshift((ctx, next) => {
  if ((ctx.get('x-amz-content-sha256') || '').startsWith('STREAMING-')) ctx.req = ctx.req.pipe(decodeAwsChunked());
  return next();
});
s3rver
  .run()
  .then(async () => {
    const samples = path.join(__dirname, 'samples');
    for (const tipo of fs.readdirSync(samples)) {
      for (const file of fs.readdirSync(path.join(samples, tipo))) {
        await put(`desa/comun/procedimientos/${tipo}/${file}`, fs.readFileSync(path.join(samples, tipo, file)));
      }
    }
    console.log(`s3rver listening on http://127.0.0.1:${port}`);
  });
