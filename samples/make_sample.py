#!/usr/bin/env python3
"""Writes the sample recipe folder samples/recipe: config.json, products.json, product 1's
position folder (model_0.shm, region_0_1.tif) and die.png, an 80 x 40 image with two dies, the
second with a dark spot. Run once from anywhere; the files it writes are kept in git."""
import json, os, struct, zlib

here = os.path.join(os.path.dirname(os.path.abspath(__file__)), "recipe")
os.makedirs(os.path.join(here, "1", "Pos1"), exist_ok=True)


def png(path, rows):
    h, w = len(rows), len(rows[0])
    raw = b"".join(b"\0" + bytes(r) for r in rows)
    chunk = lambda t, d: struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d))
    with open(path, "wb") as f:
        f.write(b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 0, 0, 0, 0))
                + chunk(b"IDAT", zlib.compress(raw)) + chunk(b"IEND", b""))


def tif(path, rows):
    h, w = len(rows), len(rows[0])
    data = b"".join(bytes(r) for r in rows)
    tags = [(256, 3, w), (257, 3, h), (258, 3, 8), (259, 3, 1), (262, 3, 1), (273, 4, 8),
            (277, 3, 1), (278, 3, h), (279, 4, len(data))]
    ifd = struct.pack("<H", len(tags)) + b"".join(struct.pack("<HHII", t, k, 1, v) if k == 4 else
                                                 struct.pack("<HHIHH", t, k, 1, v, 0) for t, k, v in tags) + b"\0\0\0\0"
    with open(path, "wb") as f:
        f.write(b"II*\0" + struct.pack("<I", 8 + len(data)) + data + ifd)


def die(img, c0, spot):
    for r in range(8, 32):
        for c in range(c0, c0 + 24):
            img[r][c] = 180
    for r in range(10, 14):
        for c in range(c0 + 2, c0 + 6):
            img[r][c] = 60
    if spot:
        for r in range(22, 25):
            for c in range(c0 + 14, c0 + 17):
                img[r][c] = 50


img = [[30] * 80 for _ in range(40)]
die(img, 8, False)
die(img, 48, True)
png(os.path.join(here, "die.png"), img)
png(os.path.join(here, "1", "Pos1", "model_0.shm"), [row[4:36] for row in img[4:36]])
tif(os.path.join(here, "1", "Pos1", "region_0_1.tif"),
    [[255 if 15 <= r <= 28 and 15 <= c <= 28 else 0 for c in range(40)] for r in range(40)])

with open(os.path.join(here, "config.json"), "w") as f:
    json.dump({"showTest": True, "procAll": True, "saveReport": False,
               "CreateWaferPie": {"AccountName": "aoi", "PassWord": "", "Address": "127.0.0.1"}}, f, indent=2)
pose = [19.5]
product = {"id": 1,
           "DefectClasses": [{"id": 1, "name": "OK", "isOK": True},
                             {"id": 2, "name": "黑点", "NGLevel": 1}],
           "Positions": [{"id": 1, "ChannelCount": 1, "model_channel": 1, "WaferWidth": 24, "WaferHeight": 24,
                          "FineMatchs": [{"angleStart": -5, "angleEnd": 10, "minScore": 70}],
                          "LightModelEnables": [True],
                          "ModelRows": pose, "ModelCols": pose, "ModelAngles": [0],
                          "RegionModelRows": pose, "RegionModelCols": pose, "RegionModelAngles": [0],
                          "MulRegions": [[{"id": 1, "enabled": True,
                                           "BinaryDefect": {"enabled": True, "defectID": 2, "contrast": 0,
                                                            "area": 4, "usethreshold": 30}}]]}]}
with open(os.path.join(here, "products.json"), "w") as f:
    json.dump({"1": product}, f, indent=2, ensure_ascii=False)
