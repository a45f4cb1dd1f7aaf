// After an AJAX form replaces part of the page, jQuery Mobile enhances the new markup and the
// element the new part names (data-foco) gets the focus.
$(document).ajaxComplete(function () {
    $("#pagina").trigger("create");
    var lFoco = $("#contenido [data-foco]").attr("data-foco");
    if (lFoco) {
        $("#" + lFoco).focus();
    }
});
