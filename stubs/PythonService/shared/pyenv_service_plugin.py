# Stand-in for the anomaly-detector plugin script (shared/pyenv_service_plugin.py) that
# PythonImageAnomalyDetector hands to the Python service: a plain stand-in with no network. It
# reads what the training stand-in learned: the mean grey level from the training features (the
# trained weights, JSON) and the training images' distances from it from the training scores
# (JSON). Each image's score map is how far each pixel's grey level lies from that mean, half of
# full scale at the largest training distance (at least one grey level), as an 8-bit
# single-channel PNG of the image's size.
import json

import pngio

_parameters = {}


def initialize(parameters):
    _parameters.update(parameters)
    with open(parameters["trainingFeaturesFilePath"], encoding="utf-8") as f:
        _parameters["mean"] = json.load(f)["mean"] * 255
    with open(parameters["trainingScoresFilePath"], encoding="utf-8") as f:
        _parameters["range"] = max(max(json.load(f)) * 255, 1)


def process(images):
    outputs = []
    mean, scale = _parameters["mean"], 127.5 / _parameters["range"]
    for image in images:
        width, height, grey = pngio.decode_grey(image)
        outputs.append(pngio.encode_grey(width, height, [abs(v - mean) * scale for v in grey]))
    return outputs
