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
