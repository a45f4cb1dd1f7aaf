// After an AJAX form replaces part of the page, jQuery Mobile enhances the new markup and the
// element the new part names (data-foco) gets the focus; the page scrolls to the one it names in
// data-scroll.
$(document).ajaxComplete(function () {
    $("#pagina").trigger("create");
    var lFoco = $("#contenido [data-foco]").attr("data-foco");
    if (lFoco) {
        $("#" + lFoco).focus();
    }
    var lScroll = $("#contenido [data-scroll]").attr("data-scroll");
    if (lScroll && $("#" + lScroll).length > 0) {
        $("html, body").scrollTop($("#" + lScroll).offset().top);
    }
});
