# Stand-in for a project report script the modeling tool runs from the Python folder: a plain
# stand-in that runs the shared report stand-in (report.py) with the same arguments.
import os
import runpy

runpy.run_path(os.path.join(os.path.dirname(os.path.abspath(__file__)), "report.py"), run_name="__main__")
