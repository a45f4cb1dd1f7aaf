// Loaded before jQuery Mobile: pages load as plain requests (no AJAX navigation nor hash history),
// so a link or form gets a whole page from the server unless it is an Ajax one.
$(document).on("mobileinit", function () {
    $.mobile.ajaxEnabled = false;
    $.mobile.hashListeningEnabled = false;
    $.mobile.pushStateEnabled = false;
    $.mobile.linkBindingEnabled = false;
});
