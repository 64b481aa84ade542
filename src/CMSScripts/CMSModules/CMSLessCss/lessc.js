// Server-side LESS compiler: JurassicLess runs this file and less-current.js after it as one
// strict-mode script. It makes the globals the less browser build needs and defines GetCss.
var window = {};
var location = { protocol: '', hostname: '', port: '', hash: '' };
var document = { getElementsByTagName: function () { return []; } };

// Compiles LESS code; returns the CSS, or the LessError of a parse or evaluation error.
function GetCss(code) {
    var less = window.less, result;
    // Imports are stylesheets that the module loads by code name.
    less.Parser.importer = function (path, currentFileInfo, callback, env) {
        var importedCode = StylesheetLoader.getStylesheetCode(path);
        if (importedCode == null) {
            return callback({ type: 'File', message: "'" + path + "' wasn't found" });
        }
        env.contents[path] = importedCode;
        new less.Parser({ filename: path, contents: env.contents, files: env.files, processImports: false })
            .parse(importedCode, function (e, root) { callback(e, root, path); });
    };
    new less.Parser().parse(code, function (e, tree) {
        try {
            result = e || tree.toCSS();
        } catch (error) {
            result = error;
        }
    });
    return result;
}
