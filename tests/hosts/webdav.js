// WebDAV test host for the WebDAV store's tests: serves a folder on 127.0.0.1 with basic authentication.
// Usage: node webdav.js PORT FOLDER USER PASSWORD
const webdav = require('webdav-server').v2;
const [port, folder, user, password] = process.argv.slice(2);
const users = new webdav.SimpleUserManager();
const account = users.addUser(user, password, false);
const privileges = new webdav.SimplePathPrivilegeManager();
privileges.setRights(account, '/', ['all']);
const server = new webdav.WebDAVServer({
  hostname: '127.0.0.1', port: Number(port),
  httpAuthentication: new webdav.HTTPBasicAuthentication(users, 'test'),
  privilegeManager: privileges,
  rootFileSystem: new webdav.PhysicalFileSystem(folder)
});
server.start(() => console.log('webdav listening on ' + port));
