# Stand-in for the anomaly-detector plugin script (shared/pyenv_service_plugin.py) that
# PythonImageAnomalyDetector hands to the Python service: a plain stand-in with no trained
# model. Each image's score map is how far each pixel's grey level lies from the image's mean
# grey level, as an 8-bit single-channel PNG of the image's size.
import pngio

_parameters = {}


def initialize(parameters):
    _parameters.update(parameters)


def process(images):
    outputs = []
    for image in images:
        width, height, grey = pngio.decode_grey(image)
        mean = sum(grey) / len(grey)
        outputs.append(pngio.encode_grey(width, height, [abs(v - mean) * 2 for v in grey]))
    return outputs
