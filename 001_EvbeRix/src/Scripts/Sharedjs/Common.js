// Common page behaviour: focus the element the model names (data-foco) and scroll to the one it
// asks for (data-scroll), on load and after a form replaced part of the page by AJAX.
function EvbeRixFocoYScroll() {
    var lPagina = $("#pagina");
    var lFoco = lPagina.attr("data-foco");
    var lScroll = lPagina.attr("data-scroll");
    if (lFoco) {
        $("#" + lFoco).focus();
    }
    if (lScroll && $("#" + lScroll).length > 0) {
        $("html, body").scrollTop($("#" + lScroll).offset().top);
    }
}

$(document).ready(EvbeRixFocoYScroll);

// Query menu: the server remembers the section opened and the last link followed.
$(document).on("collapsibleexpand", "#menuConsultas [data-role='collapsible']", function () {
    $.get($("#menuConsultas").attr("data-url-acordeon"), { AId: this.id });
});
$(document).on("click", "#menuConsultas a.LigaMenuCons", function () {
    $.ajax({ url: $("#menuConsultas").attr("data-url-liga"), data: { AId: this.id }, async: false });
});

// Statements menu: the server remembers the statement opened, and the menu scrolls back to it.
$(document).on("click", "#menuEdoFin a[data-url-consulta]", function (e) {
    e.preventDefault();
    $.ajax({ url: $("#menuEdoFin").attr("data-url-liga"), data: { AId: $(this).attr("data-anchor-retorno") }, async: false });
    window.location.href = $(this).attr("data-url-consulta");
});
$(document).ready(function () {
    var lUltima = $("#menuEdoFin a[name='" + $("#menuEdoFin").attr("data-liga-actual") + "']");
    if (lUltima.length > 0) {
        $("html, body").scrollTop(lUltima.offset().top);
    }
});

// A request that fails on the server brings the error page: its message goes above the part the
// form updates, which stays as it was.
$(document).ajaxError(function (AEvento, AXhr) {
    var lError = $("<div>").html(AXhr.responseText).find("#error");
    if (lError.length > 0) {
        $("#contenido .Error").remove();
        $("#contenido").prepend(lError);
    }
});
