# Stand-in helper of the Python service stand-in (see service_process.py): a plain stand-in that
# reads and writes the PNG images the service exchanges, with the standard library only.
import struct
import zlib

_SIGNATURE = b"\x89PNG\r\n\x1a\n"
_CHANNELS = {0: 1, 2: 3, 4: 2, 6: 4}


def _paeth(a, b, c):
    p = a + b - c
    pa, pb, pc = abs(p - a), abs(p - b), abs(p - c)
    if pa <= pb and pa <= pc:
        return a
    return b if pb <= pc else c


def decode_grey(data):
    """Returns (width, height, grey levels 0..255 row by row) of a non-interlaced PNG."""
    if data[:8] != _SIGNATURE:
        raise ValueError("not a PNG image")
    offset, idat = 8, b""
    while offset < len(data):
        length, kind = struct.unpack_from(">I4s", data, offset)
        body = data[offset + 8:offset + 8 + length]
        if kind == b"IHDR":
            width, height, depth, colour, _, _, interlace = struct.unpack(">IIBBBBB", body)
        elif kind == b"IDAT":
            idat += body
        elif kind == b"IEND":
            break
        offset += 12 + length
    if colour not in _CHANNELS or depth not in (8, 16) or interlace:
        raise ValueError("unsupported PNG format")
    channels = _CHANNELS[colour]
    colour_channels = 3 if colour in (2, 6) else 1
    sample = depth // 8
    bpp = channels * sample
    stride = width * bpp
    raw = zlib.decompress(idat)
    previous = bytearray(stride)
    grey = []
    for y in range(height):
        start = y * (stride + 1)
        kind = raw[start]
        line = bytearray(raw[start + 1:start + 1 + stride])
        for x in range(stride):
            a = line[x - bpp] if x >= bpp else 0
            b = previous[x]
            c = previous[x - bpp] if x >= bpp else 0
            if kind == 1:
                line[x] = (line[x] + a) & 0xFF
            elif kind == 2:
                line[x] = (line[x] + b) & 0xFF
            elif kind == 3:
                line[x] = (line[x] + ((a + b) >> 1)) & 0xFF
            elif kind == 4:
                line[x] = (line[x] + _paeth(a, b, c)) & 0xFF
        for x in range(width):
            pixel = x * bpp
            total = 0
            for ch in range(colour_channels):
                total += line[pixel + ch * sample]  # high byte of 16-bit samples
            grey.append(total / colour_channels)
        previous = line
    return width, height, grey


def encode_grey(width, height, levels):
    """Encodes 8-bit grey levels (row by row, 0..255) as a PNG image."""
    rows = bytearray()
    for y in range(height):
        rows.append(0)
        rows.extend(max(0, min(255, int(v))) for v in levels[y * width:(y + 1) * width])

    def chunk(kind, body):
        return struct.pack(">I", len(body)) + kind + body + struct.pack(">I", zlib.crc32(kind + body) & 0xFFFFFFFF)

    header = struct.pack(">IIBBBBB", width, height, 8, 0, 0, 0, 0)
    return _SIGNATURE + chunk(b"IHDR", header) + chunk(b"IDAT", zlib.compress(bytes(rows))) + chunk(b"IEND", b"")
