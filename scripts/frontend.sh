#!/usr/bin/env bash
# Installs the served front-end packages with npm and copies their files into the web root's
# Scripts/ and Content/ (the names BundleConfig lists).
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
web="$root/001_EvbeRix/src"
dir="$root/.frontend"
if [ ! -f "$web/Scripts/jquery.mobile-1.4.1.js" ]; then
  mkdir -p "$dir"
  (cd "$dir" && [ -f package.json ] || echo '{"private":true}' > "$dir/package.json")
  (cd "$dir" && npm install --no-audit --no-fund --silent jquery@1.9.1 jquery-ajax-unobtrusive@3.2.6 jquery.nicescroll@3.7.6 jquery-mobile@1.4.1)
  m="$dir/node_modules"
  cp "$m/jquery/jquery.js" "$web/Scripts/jquery-1.9.1.js"
  cp "$m/jquery-ajax-unobtrusive/dist/jquery.unobtrusive-ajax.js" "$web/Scripts/jquery.unobtrusive-ajax.js"
  cp "$m/jquery.nicescroll/jquery.nicescroll.js" "$web/Scripts/jquery.nicescroll.js"
  cp "$m/jquery-mobile/dist/jquery.mobile.js" "$web/Scripts/jquery.mobile-1.4.1.js"
  cp "$m/jquery-mobile/dist/jquery.mobile.structure.css" "$web/Content/jquery.mobile.structure-1.4.1.css"
  rm -rf "$web/Content/images" && cp -r "$m/jquery-mobile/dist/images" "$web/Content/images"
fi
echo "front-end files in $web/Scripts and $web/Content"
