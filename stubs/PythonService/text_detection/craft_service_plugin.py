# Stand-in for the CRAFT text-detector plugin script that PythonImageTextDetector hands to the
# Python service: a plain stand-in with no text model. It finds dark marks on a lighter
# background, joins marks that lie side by side on one line into an item, and answers
# {"items": [{x, y, width, height, text, probability}]} per image. It reads no characters: the
# text holds one "#" per mark, and the probability is the item's contrast.
import json

import pngio

_parameters = {}


def initialize(parameters):
    _parameters.update(parameters)


def _marks(width, height, grey, threshold):
    seen = bytearray(width * height)
    marks = []
    for start in range(width * height):
        if seen[start] or grey[start] >= threshold:
            continue
        seen[start] = 1
        stack, left, top, right, bottom, total, count = [start], width, height, 0, 0, 0.0, 0
        while stack:
            p = stack.pop()
            x, y = p % width, p // width
            left, top, right, bottom = min(left, x), min(top, y), max(right, x), max(bottom, y)
            total += grey[p]
            count += 1
            for q in (p - 1 if x > 0 else -1, p + 1 if x < width - 1 else -1, p - width, p + width):
                if 0 <= q < width * height and not seen[q] and grey[q] < threshold:
                    seen[q] = 1
                    stack.append(q)
        marks.append([left, top, right + 1, bottom + 1, total / count, 1])
    return marks


def _join(marks):
    marks.sort(key=lambda m: m[0])
    items = []
    for m in marks:
        for item in items:
            height = max(item[3] - item[1], m[3] - m[1])
            same_line = min(item[3], m[3]) - max(item[1], m[1]) > 0
            if same_line and m[0] - item[2] <= height:
                item[:4] = [min(item[0], m[0]), min(item[1], m[1]), max(item[2], m[2]), max(item[3], m[3])]
                item[4] = (item[4] * item[5] + m[4]) / (item[5] + 1)
                item[5] += 1
                break
        else:
            items.append(list(m))
    return items


def process(images):
    outputs = []
    for image in images:
        width, height, grey = pngio.decode_grey(image)
        mean = sum(grey) / len(grey)
        items = []
        for left, top, right, bottom, darkness, count in _join(_marks(width, height, grey, mean * 0.6)):
            items.append({"x": left, "y": top, "width": right - left, "height": bottom - top,
                          "text": "#" * count, "probability": round(1.0 - darkness / max(mean, 1.0), 3)})
        outputs.append(json.dumps({"items": items}).encode("utf-8"))
    return outputs
