// Loaded before jQuery Mobile: pages load as plain requests (no AJAX navigation nor hash history),
// so every link and form gets a whole page from the server.
$(document).on("mobileinit", function () {
    $.mobile.ajaxEnabled = false;
    $.mobile.hashListeningEnabled = false;
    $.mobile.pushStateEnabled = false;
    $.mobile.linkBindingEnabled = false;
});
