#!/usr/bin/env python3
"""Stand-in for the web servers the project names: the MacroTube web service, the Dalrania
products web service and its Download.aspx, the sample providers' feeds, pages and images,
search suggestions and translation. One HTTP server on 127.0.0.1, reached as the proxy that
http_proxy names, so every address stays as the code and the definitions write it. Each answer
is computed from the request and the files under data/. Each request is logged on standard output.

Usage: webserver.py [--port 8642] [--data DIR]"""
import argparse, base64, glob, hashlib, json, os, re, sys, threading, uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs
from xml.sax.saxutils import escape, quoteattr

SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
VENDOR = "http://services.vendor.example/"
DALRANIA = "http://services.dalrania.example/"
MACROTUBE_UPGRADE_CODE = "67d3b81c-83cd-4e92-a0a3-453af26b0125"
DATA = None


LOG_LOCK = threading.Lock()


def log(*words):
    # Requests are answered on threads of their own; one line at a time, so lines never mix.
    with LOG_LOCK:
        print(*words, flush=True)


def read_package(path):
    """A stand-in package: a text file of Name=value lines (UpgradeCode, ProductCode, Name, Version)."""
    fields = {}
    with open(path, encoding="utf-8") as f:
        for line in f:
            if "=" in line:
                key, value = line.strip().split("=", 1)
                fields[key] = value
    fields["File"] = path
    return fields


def version_key(text):
    return tuple(int(part) for part in text.split("."))


def newest_package(upgrade_code, above=None):
    packages = [read_package(p) for p in glob.glob(os.path.join(DATA, "packages", "*.msi"))]
    packages = [p for p in packages if p.get("UpgradeCode", "").strip("{}").lower() == upgrade_code.strip("{}").lower()
                and (above is None or version_key(p["Version"]) > version_key(above))]
    return max(packages, key=lambda p: version_key(p["Version"]), default=None)


def definitions():
    for path in sorted(glob.glob(os.path.join(DATA, "providers", "*.xml"))):
        yield path, ET.parse(path).getroot()


def element(name, value):
    return "<%s>%s</%s>" % (name, escape(str(value)), name)


def soap_response(namespace, method, result):
    return ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>'
            '<%sResponse xmlns="%s">%s</%sResponse></soap:Body></soap:Envelope>'
            % (SOAP, method, namespace, result, method))


def attributes(**values):
    return "".join(" %s=%s" % (name, quoteattr(str(value))) for name, value in values.items())


def provider_version(root):
    return ".".join(root.get("Version", "1.0").split(".")[:2])


def macrotube_service(method, args):
    """The MacroTube web service: its answers carry their fields as XML attributes, and a list
    is one element a provider, named as the list."""
    if method == "GetProviderList":
        return "".join(
            "<ProviderList%s/>" % attributes(ID=os.path.splitext(os.path.basename(path))[0], Version=provider_version(root),
                                         Description=root.get("Description", ""), ImageUrl=root.get("Image", ""),
                                         Name=root.get("Name", ""), UpdateUrl=VENDOR + "Providers/" + os.path.basename(path))
            for path, root in definitions())
    if method == "GetProviderSummaryList":
        return "".join(
            "<ProviderVersionList%s/>" % attributes(ID=os.path.splitext(os.path.basename(path))[0], Version=provider_version(root))
            for path, root in definitions())
    if method == "GetApplicationVersion":
        package = newest_package(MACROTUBE_UPGRADE_CODE)
        if package is None:
            return ""
        return "<ApplicationVersion%s/>" % attributes(
            UpdateUrl=VENDOR + "Packages/" + os.path.basename(package["File"]), Version=package["Version"])
    raise KeyError(method)


def products_service(method, args):
    if method == "CreateClientID":
        return element("CreateClientIDResult", uuid.uuid4())
    if method == "NotifyUsage":
        log("USAGE", args.get("clientID"), args.get("upgradeCode"), args.get("version"))
        return ""
    if method == "GetUpgradeInformation":
        package = newest_package(args["upgradeCode"], args.get("version"))
        if package is None:
            return ""
        with open(package["File"], "rb") as f:
            signature = base64.b64encode(hashlib.sha256(f.read()).digest()).decode()
        return "<GetUpgradeInformationResult>%s%s%s%s%s</GetUpgradeInformationResult>" % (
            element("Name", package["Name"]), element("Signature32", signature), element("Signature64", signature),
            element("UpgradeCode", args["upgradeCode"]), element("Version", package["Version"]))
    raise KeyError(method)


def feed(provider, query):
    """The provider's videos as an XML feed: filtered by category or search term, sorted, and paged
    by the 1-based offset and the count of the request."""
    with open(os.path.join(DATA, provider, "videos.json"), encoding="utf-8") as f:
        videos = json.load(f)
    term = query.get("q", [""])[0].lower()
    category = query.get("category", [""])[0]
    if term:
        videos = [v for v in videos if term in (v["title"] + " " + v["description"]).lower()]
    elif category:
        videos = [v for v in videos if category in v["categories"]]
    sort = query.get("sort", ["published"])[0]
    if sort == "published":
        videos.sort(key=lambda v: v["published"], reverse=True)
    elif sort == "relevance":
        videos.sort(key=lambda v: ((v["title"] + " " + v["description"]).lower().count(term) if term else 0, v["views"]), reverse=True)
    else:
        videos.sort(key=lambda v: v.get(sort, 0), reverse=True)
    offset = int(query.get("offset", ["1"])[0])
    count = int(query.get("count", ["10"])[0])
    page = videos[offset - 1:offset - 1 + count]
    entries = "".join(
        '<entry id=%s published=%s duration="%d" rating="%s"><title>%s</title><description>%s</description>'
        '<thumbnail url="http://www.%s.example/thumbs/%s.png" width="120"/><thumbnail url="http://www.%s.example/thumbs/%s.png" width="320"/>'
        '<link href="http://www.%s.example/watch/%s"/></entry>' % (
            quoteattr(v["id"]), quoteattr(v["published"]), v["duration"], v["rating"], escape(v["title"]),
            escape(v["description"]), provider, v["id"], provider, v["id"] + "-large", provider, v["id"])
        for v in page)
    return '<?xml version="1.0" encoding="utf-8"?><feed total="%d">%s</feed>' % (len(videos), entries)


def watch_page(provider, video_id):
    with open(os.path.join(DATA, provider, "videos.json"), encoding="utf-8") as f:
        for v in json.load(f):
            if v["id"] == video_id and not v.get("removed"):
                return '<html><body><video src="http://media.%s.example/%s.mp4"></video></body></html>' % (provider, video_id)
    return None


def suggestions(query):
    with open(os.path.join(DATA, "words.txt"), encoding="utf-8") as f:
        words = [w.strip() for w in f if w.strip().lower().startswith(query.lower())]
    return '<?xml version="1.0"?><toplevel>%s</toplevel>' % "".join(
        '<CompleteSuggestion><suggestion data=%s/></CompleteSuggestion>' % quoteattr(w) for w in words)


def translate(langpair, text):
    """Word by word from data/translation/<source>2<target>.json; unknown words stay as they are.
    A pair without a dictionary gets the service's error reply, which holds no translatedText."""
    source, target = langpair.split("|")
    dictionary = os.path.join(DATA, "translation", "%s2%s.json" % (source, target))
    if not os.path.isfile(dictionary):
        return '{"responseData": null, "responseDetails": "invalid translation language pair", "responseStatus": 400}'
    with open(dictionary, encoding="utf-8") as f:
        words = json.load(f)
    translated = re.sub(r"[^\W\d_]+", lambda m: words.get(m.group(0).lower(), m.group(0)), text)
    encoded = "".join(c if 32 <= ord(c) < 127 and c not in '"\\' else "\\u%04X" % ord(c) for c in translated)
    return '{"responseData": {"translatedText":"%s"}, "responseDetails": null, "responseStatus": 200}' % encoded


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.0"

    def log_message(self, format, *args):
        pass

    def target(self):
        url = urlsplit(self.path)
        host = (url.hostname or self.headers.get("Host", "")).split(":")[0]
        return host, url.path, parse_qs(url.query)

    def answer(self, status, body, content_type="text/xml; charset=utf-8"):
        data = body if isinstance(body, bytes) else body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def file(self, path, content_type):
        if not os.path.isfile(path):
            return self.answer(404, "not found", "text/plain")
        with open(path, "rb") as f:
            self.answer(200, f.read(), content_type)

    def do_GET(self):
        host, path, query = self.target()
        log("GET", host + path, "&".join("%s=%s" % (k, v[0]) for k, v in sorted(query.items())))
        match = re.match(r"^(?:feeds|www)\.(\w+)\.example$", host)
        if match and os.path.isdir(os.path.join(DATA, match.group(1))):
            provider = match.group(1)
            if host.startswith("feeds.") and path == "/videos":
                return self.answer(200, feed(provider, query))
            if path.startswith("/watch/"):
                page = watch_page(provider, path[len("/watch/"):])
                return self.answer(200, page, "text/html") if page else self.answer(404, "no such video", "text/plain")
            if path.endswith(".png"):
                return self.file(os.path.join(DATA, "images", "picture.png"), "image/png")
        if host == "services.vendor.example" and path.startswith("/Providers/"):
            return self.file(os.path.join(DATA, "providers", os.path.basename(path)), "text/xml")
        if host == "services.vendor.example" and path.startswith("/Packages/"):
            return self.file(os.path.join(DATA, "packages", os.path.basename(path)), "application/octet-stream")
        if host == "services.dalrania.example" and path == "/Download.aspx":
            package = newest_package(query["ProductID"][0], query.get("Version", [None])[0])
            return self.file(package["File"], "application/octet-stream") if package else self.answer(404, "no package", "text/plain")
        if host == "google.com" and path == "/complete/search":
            return self.answer(200, suggestions(query.get("q", [""])[0]))
        if host == "ajax.googleapis.com" and path == "/ajax/services/language/translate":
            return self.answer(200, translate(query["langpair"][0], query["q"][0]), "text/javascript; charset=utf-8")
        self.answer(404, "not found", "text/plain")

    def do_POST(self):
        host, path, query = self.target()
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        call = ET.fromstring(body).find("{%s}Body" % SOAP)[0]
        method = call.tag.split("}")[1]
        args = {child.tag.split("}")[1]: child.text for child in call}
        log("SOAP", host + path, method, " ".join("%s=%s" % item for item in sorted(args.items())))
        services = {("services.vendor.example", "/MacroTubeService.asmx"): (VENDOR, macrotube_service),
                    ("services.dalrania.example", "/Products.asmx"): (DALRANIA, products_service)}
        if (host, path) not in services:
            return self.answer(404, "not found", "text/plain")
        namespace, service = services[(host, path)]
        self.answer(200, soap_response(namespace, method, service(method, args)))


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8642)
    parser.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "data"))
    options = parser.parse_args()
    DATA = options.data
    server = ThreadingHTTPServer(("127.0.0.1", options.port), Handler)
    log("LISTENING", options.port)
    server.serve_forever()
