#!/usr/bin/env bash
# Creates the first company and its administrator, as the installer's database action does, with
# an e-mail and password you choose (asked for here, or ADMIN_EMAIL / ADMIN_PASSWORD / ADMIN_COMPANY).
# Needs the built web application (dotnet build Zenlelin.Web/Zenlelin.Web.csproj).
set -euo pipefail
APP_DIR="$(cd "$(dirname "$0")/.." && pwd)"
[ -n "${ADMIN_COMPANY:-}" ] || read -rp "Company name: " ADMIN_COMPANY
[ -n "${ADMIN_EMAIL:-}" ] || read -rp "Administrator e-mail: " ADMIN_EMAIL
[ -n "${ADMIN_PASSWORD:-}" ] || { read -rsp "Password: " ADMIN_PASSWORD; echo; }
CONNECTION="$(sed -n 's/.*name="DefaultConnection" connectionString="\([^"]*\)".*/\1/p' "$APP_DIR/Web.config")"
export ADMIN_COMPANY ADMIN_EMAIL ADMIN_PASSWORD CONNECTION
cd "$APP_DIR/bin"
MONO_PATH=. csharp -r:Zenlelin.Web.Data.dll -r:Microsoft.AspNet.Identity.dll -r:Zenlelin.Domain.dll \
    -r:Dapper.dll -r:MySqlConnector.dll -r:EntityFramework.dll -r:System.Data.dll "$APP_DIR/host/create-admin.cs"
