// After an AJAX form replaces part of the page, jQuery Mobile enhances the new markup.
$(document).ajaxComplete(function () {
    $("#pagina").trigger("create");
});
