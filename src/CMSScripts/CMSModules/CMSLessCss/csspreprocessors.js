// Module script of the LESS preprocessor: brings less-current.js, which lies beside this file, into the page.
document.write('<script type="text/javascript" src="' + document.currentScript.src.replace(/[^\/]*$/, 'less-current.js') + '"><\/script>');
