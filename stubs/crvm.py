"""Stand-in support shared by the `crosslang` tool stand-in and the package server stand-in.

Reads and writes .crvm packages in the layout that src/CrossLangFile.cs reads: big-endian, a
header "TCROSSVM" with the format version and the package version, then chunks (a 4-byte name, a
4-byte size, the body), strings written as indices into the STRS table. FILE chunks (a path
index and the file's bytes) carry a template's own files; the app's reader skips them.
"""
import json
import struct

STAGES = ["dev", "alpha", "beta", "prod"]
FORMAT_VERSION = (1, 0, 0, 0, 3)


def parse_version(text):
    """"major[.minor[.patch[.build]]][-stage]" to a tuple, with the defaults 1.0.0.0-dev."""
    numbers, _, stage = text.strip().partition("-")
    parts = [int(p) for p in numbers.split(".") if p.strip()]
    parts += [1, 0, 0, 0][len(parts):]
    return tuple(parts[:4]) + (STAGES.index(stage) if stage else 0,)


def version_text(version):
    return "%d.%d.%d.%d-%s" % (version[:4] + (STAGES[version[4]],))


def version_bytes(version):
    return bytes(version[:3]) + struct.pack(">H", (version[3] << 2) | version[4])


def read_version(data, offset):
    packed = struct.unpack_from(">H", data, offset + 3)[0]
    return tuple(data[offset:offset + 3]) + (packed >> 2, packed & 3)


class _Writer:
    def __init__(self):
        self.strings = []
        self.chunks = []

    def string(self, text):
        if text not in self.strings:
            self.strings.append(text)
        return struct.pack(">I", self.strings.index(text))

    def strings_list(self, items):
        return struct.pack(">I", len(items)) + b"".join(self.string(s) for s in items)

    def chunk(self, name, body):
        self.chunks.append(name + struct.pack(">I", len(body)) + body)


def write_package(path, name, version, info, dependencies=(), icon=None, functions=(), classes=(), files=None):
    """functions: (doc, name, args); classes: (doc, name, base, entries), each entry
    (flags, doc, name, args); files: {relative path: bytes}."""
    w = _Writer()
    u32 = lambda n: struct.pack(">I", n)
    w.chunk(b"NAME", w.string(name))
    w.chunk(b"INFO", w.string(json.dumps(info)))
    for dep_name, dep_version in dependencies:
        w.chunk(b"DEPS", w.string(dep_name) + version_bytes(dep_version))
    if icon is not None:
        w.chunk(b"ICON", u32(0))
        w.chunk(b"RESO", icon)
    bodies = []  # one CHKS entry per function body; its name parts are the argument names

    def body(args):
        bodies.append(w.strings_list(args) + u32(0))
        return u32(len(bodies) - 1)
    funs = b"".join(w.strings_list([doc, fname]) + body(args) for doc, fname, args in functions)
    clss = b""
    for doc, cname, base, entries in classes:
        clss += w.string(doc) + w.strings_list(cname.split(".")) + w.strings_list(base.split(".")) + u32(len(entries))
        for flags, edoc, ename, args in entries:
            clss += bytes([flags]) + w.string(edoc) + w.string(ename) + w.strings_list(args)
            clss += body(args) if flags & 4 == 0 else u32(0)
    w.chunk(b"FUNS", u32(len(functions)) + funs)
    w.chunk(b"CHKS", u32(len(bodies)) + b"".join(bodies))
    w.chunk(b"CLSS", u32(len(classes)) + clss)
    for rel, data in sorted((files or {}).items()):
        w.chunk(b"FILE", w.string(rel) + data)
    strs = u32(len(w.strings)) + b"".join(u32(len(s.encode())) + s.encode() for s in w.strings)
    chunks = [b"STRS" + u32(len(strs)) + strs] + w.chunks
    with open(path, "wb") as f:
        f.write(b"TCROSSVM" + version_bytes(FORMAT_VERSION) + version_bytes(version) + u32(len(chunks)) + b"".join(chunks))


def read_package(path):
    """The parts the stand-ins need: name, version, info, icon and carried files."""
    with open(path, "rb") as f:
        data = f.read()
    if data[:8] != b"TCROSSVM":
        raise ValueError("not a package: " + path)
    pkg = {"name": "", "version": read_version(data, 13), "info": {}, "icon": None, "files": {}}
    strings, resources, icon = [], [], -1
    count, = struct.unpack_from(">I", data, 18)
    pos = 22
    for _ in range(count):
        name, size = data[pos:pos + 4], struct.unpack_from(">I", data, pos + 4)[0]
        body = data[pos + 8:pos + 8 + size]
        pos += 8 + size
        index = lambda: strings[struct.unpack_from(">I", body, 0)[0]]
        if name == b"STRS":
            p = 4
            for _ in range(struct.unpack_from(">I", body, 0)[0]):
                n = struct.unpack_from(">I", body, p)[0]
                strings.append(body[p + 4:p + 4 + n].decode())
                p += 4 + n
        elif name == b"NAME":
            pkg["name"] = index()
        elif name == b"INFO":
            pkg["info"] = json.loads(index() or "{}") or {}
        elif name == b"ICON":
            icon = struct.unpack_from(">I", body, 0)[0]
        elif name == b"RESO":
            resources.append(body)
        elif name == b"FILE":
            pkg["files"][index()] = body[4:]
    if 0 <= icon < len(resources):
        pkg["icon"] = resources[icon]
    return pkg
