// Common page behaviour: on load, focus the element the model names (data-foco) and scroll to the
// one it asks for (data-scroll); Site.mobile.js does the same after an AJAX form.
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

// Cards' search box: offers the matches of what is typed (the server gives at most 10); picking
// one posts its id and shows its card in #contenido. The radios save the search by name or key.
$(document).on("input", "input[data-url-busqueda]", function () {
    var lCaja = $(this), lTermino = lCaja.val(), lLista = $("#" + lCaja.attr("data-lista"));
    if ($.trim(lTermino) === "") {
        lLista.empty();
        return;
    }
    $.getJSON(lCaja.attr("data-url-busqueda"), { term: lTermino }, function (AItems) {
        if (lCaja.val() !== lTermino) {
            return;
        }
        lLista.empty();
        $.each(AItems, function (i, AItem) {
            lLista.append($("<li/>").append($("<a href='#'/>").attr("data-id", AItem.value).text(AItem.label)));
        });
        if (lLista.hasClass("ui-listview")) {
            lLista.listview("refresh");
        }
    });
});
$(document).on("click", "ul[data-url-item] a[data-id]", function (e) {
    e.preventDefault();
    var lLista = $(this).closest("ul"), lDatos = {};
    lDatos[lLista.attr("data-campo-id")] = $(this).attr("data-id");
    $("#" + lLista.attr("data-caja")).val($(this).text());
    lLista.empty();
    $.post(lLista.attr("data-url-item"), lDatos, function (AHtml) {
        $("#contenido").html(AHtml);
    });
});
$(document).on("change", "input[data-url-pref]", function () {
    $.get($(this).attr("data-url-pref"), { APref: this.value }, function () {
        $("input[data-url-busqueda]").trigger("input");
    });
});

// Article card: the valuation panel's state is saved; a method chosen is saved and values the card again.
$(document).on("collapsibleexpand collapsiblecollapse", "#valuacion", function (e) {
    var lExpandido = e.type === "collapsibleexpand";
    $("#DatosValuacionExpandidos").val(lExpandido);
    $.get($(this).attr("data-url-visibilidad"), { AValor: lExpandido });
});
$(document).on("change", "#cmbValuacion", function () {
    var lForma = $(this.form);
    $.get($(this).attr("data-url-preferencia"), { AValuacion: $(this).val() }, function () {
        lForma.submit();
    });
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
