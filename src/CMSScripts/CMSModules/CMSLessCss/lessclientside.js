// Client-side LESS compiler of the stylesheet editor. GetCss(code) returns the CSS, or
// "err|<line>|<message>|<type>|<code line>|<column>|<file name>" on a LESS error (file name empty
// for the edited stylesheet, which is parsed as "input"), or "err|<message>" for a script exception.
function GetCss(code) {
    var result;
    // Imports are fetched synchronously from urlBase, which the page defines, by stylesheet name.
    less.Parser.importer = function (path, currentFileInfo, callback, env) {
        var request = new XMLHttpRequest();
        request.open('GET', urlBase + encodeURIComponent(path.replace(/\.less$/i, '')), false);
        request.send(null);
        if (request.status !== 200) {
            return callback({ type: 'File', message: "'" + path + "' wasn't found" });
        }
        env.contents[path] = request.responseText;
        new less.Parser({ filename: path, contents: env.contents, files: env.files, processImports: false })
            .parse(request.responseText, function (e, root) { callback(e, root, path); });
    };
    try {
        new less.Parser({ filename: 'input' }).parse(code, function (e, tree) {
            if (!e) {
                try {
                    result = tree.toCSS();
                    return;
                } catch (error) {
                    e = error;
                }
            }
            result = ['err', e.line, e.message, e.type, e.extract[1], e.column + 1,
                e.filename === 'input' ? '' : e.filename].join('|');
        });
    } catch (exception) {
        result = 'err|' + exception.message;
    }
    return result;
}
