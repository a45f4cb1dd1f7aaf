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
