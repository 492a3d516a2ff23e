#!/usr/bin/env python3
"""Finds the largest set of first-commit files that compile: build, drop every file with an error, repeat.
Writes the <Compile Remove> list into Assembly-CSharp.csproj. Usage: fixpoint.py [REPO_ROOT]. New files that fail are left out too (listed at the end); with --strict it stops on them instead."""
import re, subprocess, sys, os
root = os.path.abspath(next((a for a in sys.argv[1:] if not a.startswith("--")), os.getcwd()))
proj = os.path.join(root, "Assembly-CSharp.csproj")
first = subprocess.run(["git","-C",root,"rev-list","--max-parents=0","HEAD"],capture_output=True,text=True).stdout.split()[-1]
allfiles = sorted(subprocess.run(["git","-C",root,"ls-tree","-r","--name-only",first,"001_Assets","002_Assets"],capture_output=True,text=True).stdout.split("\n"))
allfiles = [f for f in allfiles if f.endswith(".cs") and os.path.exists(os.path.join(root, f))]
# plus untracked new files are always included (they are ours)
removed = set()
def write(removed):
    text = open(proj).read()
    items = "".join(f'    <Compile Remove="{f}" />\n' for f in sorted(removed))
    text = re.sub(r"(<ItemGroup Condition=\"'\$\(AllFiles\)' != 'true'\">\n)(.*?)(  </ItemGroup>)", lambda m: m.group(1)+items+m.group(3), text, flags=re.S)
    open(proj,"w").write(text)
start_empty = "--from-current" not in sys.argv
if not start_empty:
    removed = set(re.findall(r'<Compile Remove="([^"]+)"', open(proj).read()))
    # try re-adding everything
    removed = set()
write(removed)
pat = re.compile(r"^(/[^(]+)\((\d+),(\d+)\): error (CS\d+): (.*?) \[")
while True:
    out = subprocess.run(["dotnet","build",proj,"-nologo","-clp:NoSummary","-v:q"],capture_output=True,text=True,cwd=root).stdout
    bad = {}
    other = []
    for line in out.splitlines():
        m = pat.match(line.strip())
        if m:
            p = os.path.relpath(m.group(1), root)
            bad.setdefault(p, []).append((m.group(4), m.group(5)))
        elif " error " in line:
            other.append(line)
    ours = [p for p in bad if p not in allfiles]
    if ours and "--strict" in sys.argv:
        print("ERRORS IN NEW FILES:")
        for p in ours:
            for e in bad[p][:10]: print(" ", p, e)
        sys.exit(1)
    if not bad:
        if other:
            print("\n".join(other[:20])); sys.exit(1)
        break
    print(f"dropping {len(bad)} files")
    removed |= set(bad)
    write(removed)
newout = sorted(r for r in removed if r not in allfiles)
print(f"in build: {len(allfiles)-len(removed)+len(newout)} / {len(allfiles)} first-commit files; new files left out: {len(newout)}")
for r in newout: print("  new, left out:", r)
