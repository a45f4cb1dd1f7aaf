// After an AJAX form replaces part of the page, jQuery Mobile enhances the new markup and the
// element the new part names (data-foco) gets the focus; the one it asks for (data-scroll) is shown.
$(document).ajaxComplete(function () {
    $("#pagina").trigger("create");
    var lFoco = $("#contenido [data-foco]").attr("data-foco");
    var lScroll = $("#contenido [data-scroll]").attr("data-scroll");
    if (lFoco) {
        $("#" + lFoco).focus();
    }
    if (lScroll && $("#" + lScroll).length > 0) {
        $("html, body").scrollTop($("#" + lScroll).offset().top);
    }
});

// A list whose choice changes the form's other lists (data-refrescar: the action that refills
// them) sends the form there and shows the answer in its place.
$(document).on("change", "select[data-refrescar]", function () {
    $.post($(this).attr("data-refrescar"), $(this).closest("form").serialize(), function (AHtml) {
        $("#contenido").html(AHtml);
    });
});
