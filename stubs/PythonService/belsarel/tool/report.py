# Stand-in for the report scripts the modeling tool runs from the Python folder (belsarel/tool:
# report.py for the runtime report; classification_report.py, segmentation_report.py and
# anomalydetection_report.py for the project report): a plain stand-in that writes no workbook and
# uses no macro. It reads the report data (--json) and writes the export file (--export_path) as
# CSV: a header, then one row per image, and per task result for the runtime report.
import argparse
import csv
import json


def main():
    parser = argparse.ArgumentParser()
    for name in ("--json", "--img_path", "--export_path", "--macro_path"):
        parser.add_argument(name)
    args = parser.parse_args()
    with open(args.json, encoding="utf-8-sig") as f:
        data = json.load(f)
    with open(args.export_path, "w", encoding="utf-8", newline="") as f:
        writer = csv.writer(f)
        if "datasetName" in data:
            writer.writerow(["image", "comment", "groups", "final", "task", "taskType", "result", "detections"])
            for image in data.get("images") or []:
                for task in image.get("taskResult") or [{}]:
                    writer.writerow([image.get("originalImageFilePath"), image.get("imageComment"),
                                     " ".join(image.get("group") or []), image.get("finalTaskInspectionResult"),
                                     task.get("taskName"), task.get("taskType"), task.get("taskInspectionResult"),
                                     task.get("detectionNumber")])
        else:
            writer.writerow(["image", "comment", "groups", "isTrain", "prediction", "task"])
            for image in data.get("images") or []:
                writer.writerow([image.get("originalImageFilePath"), image.get("imageComment"),
                                 " ".join(image.get("group") or []), image.get("isTrain"),
                                 "; ".join(image.get("predictionResult") or []), data.get("taskName")])


if __name__ == "__main__":
    main()
