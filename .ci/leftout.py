#!/usr/bin/env python3
"""Recomputes each project's LeftOut item group: builds, leaves out every file with a compile
error, and repeats until the project builds. Usage: python3 .ci/leftout.py [csproj ...]
(projects in dependency order; default: all in the solution's order below)."""
import os, re, subprocess, sys

ORDER = ["stubs/XLog/XLog.csproj", "stubs/Android/Android.csproj", "Evtero/Evtero.csproj",
         "Core/Core.csproj", "Lanmeza.Common/Lanmeza.Common.csproj",
         "EventStreaming/EventStreaming.csproj", "ApiCommunication/ApiCommunication.csproj",
         "Slots.Common/Slots.Common.csproj", "stubs/GameServer/GameServer.csproj",
         "ReelsEngine/ReelsEngine.csproj",
         "MinigameEngine/MinigameEngine.csproj",
         "BrivaRix.Common/BrivaRix.Common.csproj", "tests/Tests.csproj", "Com/Com.csproj",
         "ComGalsazo/ComGalsazo.csproj", "Lanmeza.Android/Lanmeza.Android.csproj",
         "Slots.Android/Slots.Android.csproj", "BrivaRix.Android/BrivaRix.Android.csproj",
         "stubs/AndroidHost/AndroidHost.csproj"]
ERR = re.compile(r"^(/[^(]+\.cs)\(\d+,\d+\): error (CS\d+)")
GROUP = re.compile(r"(<ItemGroup Label=\"LeftOut\"[^>]*>\n)(.*?)(  </ItemGroup>)", re.S)

def entries(text):
    return re.findall(r'<Compile Remove="([^"]+)"', GROUP.search(text).group(2))

def write(proj, items, text):
    body = "".join('    <Compile Remove="%s" />\n' % i for i in sorted(set(items)))
    text = GROUP.sub(lambda m: m.group(1) + body + m.group(3), text)
    open(proj, "w").write(text)

def run(proj, reset):
    pdir = os.path.dirname(os.path.abspath(proj))
    text = open(proj).read()
    if not GROUP.search(text):
        res = subprocess.run(["dotnet", "build", proj, "--no-restore", "-nologo", "-v:q"], capture_output=True, text=True)
        print("%s: %s" % (proj, "builds" if res.returncode == 0 else "DOES NOT BUILD"))
        return
    items = [] if reset else entries(text)
    write(proj, items, text)
    for rnd in range(40):
        res = subprocess.run(["dotnet", "build", proj, "--no-restore", "-nologo", "-v:q", "-clp:NoSummary"],
                             capture_output=True, text=True)
        out = res.stdout
        bad = set()
        other = []
        for line in out.splitlines():
            m = ERR.match(line.strip())
            if m and ("[" + os.path.abspath(proj) + "]") in line:
                bad.add(os.path.relpath(m.group(1), pdir))
            elif " error " in line and ("[" + os.path.abspath(proj) + "]") in line:
                other.append(line)
        if not bad:
            if res.returncode != 0:
                print("\n".join([l for l in out.splitlines() if " error " in l][:20]))
                print("%s: does not build (see above)" % proj)
                return
            print("%s: %d files left out after %d rounds" % (proj, len(items), rnd + 1))
            return
        items += sorted(bad)
        write(proj, items, open(proj).read())
    print("%s: did not settle" % proj)

if __name__ == "__main__":
    args = [a for a in sys.argv[1:] if not a.startswith("-")]
    for p in args or ORDER:
        run(p, "--reset" in sys.argv)
