#!/usr/bin/env bash
# Starts DewPoint on the stand-in Android device, with the weather service's stand-in on a loopback
# port, reached through http_proxy. DEVICE_LOCATION=LAT,LON is the device's position (none: no fix);
# WEATHER_PORT the stand-in's port (5077). Commands come on standard input; see README.md.
set -e
here=$(cd "$(dirname "$0")" && pwd)
for project in AndroidDevice WeatherService; do
    log=$(dotnet build "$here/$project/$project.csproj" -nologo -v q) || { echo "$log" >&2; exit 1; }
done
port=${WEATHER_PORT:-5077}
dotnet "$here/WeatherService/bin/Debug/net10.0/WeatherService.dll" --urls "http://127.0.0.1:$port" >/dev/null 2>&1 &
service=$!
trap 'kill $service 2>/dev/null' EXIT
for _ in $(seq 100); do
    (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.1
done
http_proxy="http://127.0.0.1:$port" dotnet "$here/AndroidDevice/bin/Debug/net10.0/AndroidDevice.dll"
