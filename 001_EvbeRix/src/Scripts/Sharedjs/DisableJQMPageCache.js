// Pages are not kept in the DOM after they are left.
$(document).on("pagehide", "div[data-role='page']", function () {
    $(this).remove();
});
