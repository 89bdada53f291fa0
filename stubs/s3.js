// Starts s3rver, the npm package that stands in for Amazon S3, on 127.0.0.1 with the bucket the
// app uses, and uploads the sample procedure documents of samples/<tipo>/ under
// desa/comun/procedimientos/<tipo>/ (desa is the S3 environment of @LOCAL).
// Usage: node s3.js <port> <data folder>
const S3rver = require('s3rver');
const fs = require('fs');
const path = require('path');

const [port, directory] = process.argv.slice(2);
const bucket = 'app-storage-example';

function put(key, body) {
  const url = `http://127.0.0.1:${port}/${bucket}/${key.split('/').map(encodeURIComponent).join('/')}`;
  return fetch(url, { method: 'PUT', body }).then((response) => {
    if (!response.ok) throw new Error(`PUT ${key}: ${response.status}`);
  });
}

new S3rver({ address: '127.0.0.1', port: Number(port), directory, silent: true, configureBuckets: [{ name: bucket }] })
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
