# Stand-in for the Python service script that Belsarel.VI.Core.Engine.Python.PythonService
# starts: a plain stand-in. It speaks PythonService's memory-mapped protocol and hands the
# images it is sent to a plugin script.
#
# Command line: service_process.py <plugin script> <service name> <parent pid>
# Maps ({service}_init_param, _init_res, _process_img, _process_res) hold an int32 LE count,
# then for each entry an int32 LE length and its bytes. On Windows they are named maps; elsewhere
# PythonService keeps them in files of the same name in the temp folder ($TMPDIR or /tmp).
# Plugin scripts define initialize(parameters: dict) and process(images: list of PNG bytes)
# -> list of bytes, one entry per image.
import importlib.util
import json
import mmap
import os
import struct
import sys
import time

READY = "service_runnning"
REQUEST = "process_images"
DEFAULT_MAP_SIZE = 1073741824


def open_map(name):
    if os.name == "nt":
        return mmap.mmap(-1, DEFAULT_MAP_SIZE, tagname=name)
    path = os.path.join(os.environ.get("TMPDIR") or "/tmp", name)
    with open(path, "r+b") as f:
        return mmap.mmap(f.fileno(), 0)


def read_entries(m):
    count, = struct.unpack_from("<i", m, 0)
    offset = 4
    entries = []
    for _ in range(count):
        length, = struct.unpack_from("<i", m, offset)
        offset += 4
        entries.append(bytes(m[offset:offset + length]))
        offset += length
    return entries


def write_entries(m, entries):
    # Bytes first, lengths after them and the count last, so a reader polling the map never
    # sees a new length over old bytes.
    offset = 4
    for entry in entries:
        m[offset + 4:offset + 4 + len(entry)] = entry
        struct.pack_into("<i", m, offset, len(entry))
        offset += 4 + len(entry)
    struct.pack_into("<i", m, 0, len(entries))
    m.flush()


def read_string(m):
    entries = read_entries(m)
    return entries[0].decode("utf-8") if entries else None


def load_plugin(path):
    spec = importlib.util.spec_from_file_location("service_plugin", path)
    module = importlib.util.module_from_spec(spec)
    spec.loader.exec_module(module)
    return module


def parent_alive(pid):
    if os.name == "nt":
        return True
    try:
        os.kill(pid, 0)
        return True
    except OSError:
        return False


def main():
    plugin_path, service_name, parent_pid = sys.argv[1], sys.argv[2], int(sys.argv[3])
    # Plugins import the helpers beside this script.
    sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
    plugin = load_plugin(plugin_path)

    parameter_map = open_map(service_name + "_init_param")
    result_map = open_map(service_name + "_init_res")
    parameters = read_string(parameter_map)
    plugin.initialize(json.loads(parameters) if parameters else {})
    write_entries(result_map, [READY.encode("utf-8")])
    print("service %s running with %s" % (service_name, os.path.basename(plugin_path)), flush=True)

    while parent_alive(parent_pid):
        if read_string(result_map) != REQUEST:
            time.sleep(0.002)
            continue
        image_map = open_map(service_name + "_process_img")
        output_map = open_map(service_name + "_process_res")
        try:
            write_entries(output_map, plugin.process(read_entries(image_map)))
        finally:
            image_map.close()
            output_map.close()
        write_entries(result_map, [READY.encode("utf-8")])


if __name__ == "__main__":
    main()
