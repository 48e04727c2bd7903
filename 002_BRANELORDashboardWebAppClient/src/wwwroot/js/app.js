// Page scripts for the BRANELOR Data Dashboard client: window size reporting, SVG charts and tile
// maps, CSV and image downloads. Plain JavaScript; every function the C# calls is global (window.X).
// Records arrive as camelCase JSON; each Generate* function draws into its own fixed div id.
(function ()
{
    "use strict";

    var ASSEMBLY = "BRANELOR.Dashboard.WebApp.Client";
    var NS = "http://www.w3.org/2000/svg";
    var MONTHS = ["Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"];
    var COLOURS = ["#0b6e4f", "#f2a541", "#3a86c8", "#c8553d", "#8a6fb3", "#5fad56"];
    var resizeListening = false, resizeTimer = null, styleAdded = false;

    // ---- Window size ----------------------------------------------------------------------------

    function reportDimensions()
    {
        if (window.DotNet && DotNet.invokeMethodAsync)
        {
            DotNet.invokeMethodAsync(ASSEMBLY, "UpdateBrowserDimensions", window.innerWidth, window.innerHeight)
                .catch(function (e) { console.warn("UpdateBrowserDimensions failed", e); });
        }
    }

    // Reports the window size now and after every resize (debounced); the listener is added once.
    window.BodyResized = function ()
    {
        reportDimensions();
        if (resizeListening) { return; }
        resizeListening = true;
        window.addEventListener("resize", function ()
        {
            clearTimeout(resizeTimer);
            resizeTimer = setTimeout(reportDimensions, 150);
        });
    };

    // ---- Shared drawing helpers -----------------------------------------------------------------

    function svgEl(tag, attrs, parent, text)
    {
        var e = document.createElementNS(NS, tag);
        for (var k in attrs) { e.setAttribute(k, attrs[k]); }
        if (text != null) { e.textContent = text; }
        if (parent) { parent.appendChild(e); }
        return e;
    }

    function fmt(v, money)
    {
        var n = Number(v) || 0;
        var s = n.toLocaleString("en-GB", { maximumFractionDigits: money && Math.abs(n) >= 100 ? 0 : 2 });
        return money ? "£" + s : s;
    }

    function list(x) { return Array.isArray(x) ? x.filter(function (r) { return r; }) : []; }

    function pct(v) { return (Number(v) || 0).toFixed(2) + "%"; }

    // Clears the div and returns its drawing size, or null when the div is absent.
    function prepare(divId, dim, fallbackHeight)
    {
        var div = document.getElementById(divId);
        if (!div) { return null; }
        div.innerHTML = "";
        if (!styleAdded)
        {
            styleAdded = true;
            var st = document.createElement("style");
            st.textContent = ".bdv-pt:hover circle{opacity:1;r:5px}" +
                ".bdv-hover:hover{stroke:#222;stroke-width:2}" +
                ".bdv-zoom button{margin:0 4px 4px 0;min-width:30px;cursor:pointer}";
            document.head.appendChild(st);
        }
        var winW = (dim && dim.width) || window.innerWidth;
        var winH = (dim && dim.height) || window.innerHeight;
        var width = Math.max(280, Math.min(div.clientWidth || winW * 0.8, winW));
        var height = parseInt(div.style.height, 10) || fallbackHeight || Math.max(300, Math.min(500, Math.round(winH * 0.6)));
        return { div: div, width: width, height: height };
    }

    function newSvg(c, w, h)
    {
        return svgEl("svg", { xmlns: NS, width: w, height: h, viewBox: "0 0 " + w + " " + h, "font-family": "sans-serif", "font-size": 12, fill: "currentColor" }, c.div);
    }

    function noData(c)
    {
        var p = document.createElement("p");
        p.textContent = "There are no records to show for the filters selected.";
        c.div.appendChild(p);
    }

    function toDate(s)
    {
        var m = /^(\d{4})-(\d{2})/.exec(s || "");
        return m ? new Date(+m[1], +m[2] - 1, 1) : null;
    }

    function niceMax(v)
    {
        if (!(v > 0)) { return 1; }
        var p = Math.pow(10, Math.floor(Math.log10(v))), r = v / p;
        return (r <= 1 ? 1 : r <= 2 ? 2 : r <= 5 ? 5 : 10) * p;
    }

    // Line over dated axes; yearly maps a year to its value, shown with the month's value on hover.
    function lineChart(divId, dim, monthly, yearly, o)
    {
        var c = prepare(divId, dim, o.height);
        if (!c) { return; }
        var pts = list(monthly).map(function (p) { return { d: toDate(p && p.date), v: Number(o.value(p)) || 0 }; })
            .filter(function (p) { return p.d; }).sort(function (a, b) { return a.d - b.d; });
        if (!pts.length) { return noData(c); }
        var m = { l: o.money ? 70 : 60, r: 20, t: 14, b: 34 }, w = c.width - m.l - m.r, h = c.height - m.t - m.b;
        var svg = newSvg(c, c.width, c.height);
        var t0 = pts[0].d, t1 = pts[pts.length - 1].d, span = (t1 - t0) || 1;
        var x = function (d) { return m.l + (pts.length > 1 ? (d - t0) / span * w : w / 2); };
        var max = niceMax(Math.max.apply(null, pts.map(function (p) { return p.v; })));
        var y = function (v) { return m.t + h - v / max * h; };
        for (var i = 0; i <= 4; i++)
        {
            var yv = y(max * i / 4);
            svgEl("line", { x1: m.l, x2: m.l + w, y1: yv, y2: yv, stroke: "#999", "stroke-opacity": 0.3 }, svg);
            svgEl("text", { x: m.l - 6, y: yv + 4, "text-anchor": "end" }, svg, fmt(max * i / 4, o.money));
        }
        var months = (t1.getFullYear() - t0.getFullYear()) * 12 + t1.getMonth() - t0.getMonth();
        var room = Math.max(1, Math.floor(w / 70)), ticks = [];
        if (months > 24)
        {
            var y0 = t0.getFullYear() + (t0.getMonth() ? 1 : 0), ys = Math.ceil((t1.getFullYear() - y0 + 1) / room);
            for (var yr = y0; yr <= t1.getFullYear(); yr += ys) { ticks.push([new Date(yr, 0, 1), String(yr)]); }
        }
        else
        {
            for (var k = 0; k <= months; k += Math.ceil((months + 1) / room))
            {
                var d = new Date(t0.getFullYear(), t0.getMonth() + k, 1);
                ticks.push([d, MONTHS[d.getMonth()] + " " + d.getFullYear()]);
            }
        }
        svgEl("line", { x1: m.l, x2: m.l + w, y1: m.t + h, y2: m.t + h, stroke: "currentColor" }, svg);
        ticks.forEach(function (t)
        {
            svgEl("line", { x1: x(t[0]), x2: x(t[0]), y1: m.t + h, y2: m.t + h + 5, stroke: "currentColor" }, svg);
            svgEl("text", { x: x(t[0]), y: m.t + h + 18, "text-anchor": "middle" }, svg, t[1]);
        });
        var path = pts.map(function (p, j) { return (j ? "L" : "M") + x(p.d).toFixed(1) + "," + y(p.v).toFixed(1); }).join("");
        svgEl("path", { d: path + "L" + x(t1) + "," + y(0) + "L" + x(t0) + "," + y(0) + "Z", fill: o.colour, "fill-opacity": 0.12, stroke: "none" }, svg);
        svgEl("path", { d: path, fill: "none", stroke: o.colour, "stroke-width": 2 }, svg);
        var step = pts.length > 1 ? w / (pts.length - 1) : w;
        pts.forEach(function (p)
        {
            var g = svgEl("g", { "class": "bdv-pt" }, svg), yearValue = yearly ? yearly[p.d.getFullYear()] : null;
            svgEl("rect", { x: x(p.d) - step / 2, y: m.t, width: step, height: h, fill: "transparent" }, g);
            svgEl("circle", { cx: x(p.d), cy: y(p.v), r: 3, fill: o.colour, opacity: pts.length > 40 ? 0 : 1 }, g);
            svgEl("title", {}, g, MONTHS[p.d.getMonth()] + " " + p.d.getFullYear() + ": " + fmt(p.v, o.money) + " " + o.label +
                (yearValue != null ? "\n" + p.d.getFullYear() + " " + o.yearLabel + ": " + fmt(o.yearValue ? o.yearValue(yearValue) : yearValue, o.money) : ""));
        });
    }

    // Horizontal bars, one row per label; rows' parts are stacked as counts or, with o.shares, as
    // shares of the row's total.
    function barChart(divId, dim, rows, keys, o)
    {
        var c = prepare(divId, dim, o.height);
        if (!c) { return; }
        if (!rows.length) { return noData(c); }
        var legend = keys.length > 1 ? 26 : 0, m = { l: 170, r: o.shares ? 20 : 120, t: 10 + legend, b: 26 };
        var w = c.width - m.l - m.r, h = o.height ? c.height - m.t - m.b : rows.length * 44, band = h / rows.length;
        var svg = newSvg(c, c.width, h + m.t + m.b);
        var totals = rows.map(function (r) { return r.parts.reduce(function (s, p) { return s + (Number(p) || 0); }, 0); });
        var max = o.shares ? 100 : niceMax(Math.max.apply(null, totals));
        var lx = m.l;
        keys.forEach(function (k, i)
        {
            if (!legend) { return; }
            svgEl("rect", { x: lx, y: 6, width: 12, height: 12, fill: COLOURS[i % COLOURS.length] }, svg);
            svgEl("text", { x: lx + 16, y: 16 }, svg, k);
            lx += 24 + k.length * 6.5;
        });
        for (var i = 0; i <= 4; i++)
        {
            var gx = m.l + w * i / 4;
            svgEl("line", { x1: gx, x2: gx, y1: m.t, y2: m.t + h, stroke: "#999", "stroke-opacity": 0.3 }, svg);
            svgEl("text", { x: gx, y: m.t + h + 16, "text-anchor": "middle" }, svg, o.shares ? (25 * i) + "%" : fmt(max * i / 4));
        }
        rows.forEach(function (r, ri)
        {
            var top = m.t + ri * band + band * 0.15, bh = band * 0.7, at = m.l, total = totals[ri];
            svgEl("text", { x: m.l - 8, y: top + bh / 2 + 4, "text-anchor": "end" }, svg, String(r.label || "").slice(0, 26));
            r.parts.forEach(function (v, pi)
            {
                v = Number(v) || 0;
                var share = o.shares ? (total ? v / total * 100 : 0) : r.share, bw = (o.shares ? share : v) / max * w;
                var rect = svgEl("rect", { x: at, y: top, width: Math.max(0, bw), height: bh, fill: COLOURS[pi % COLOURS.length], "class": "bdv-hover" }, svg);
                svgEl("title", {}, rect, r.label + (keys.length > 1 ? ", " + keys[pi] : "") + ": " + fmt(v) + " (" + pct(share) + ")");
                at += bw;
            });
            if (!o.shares) { svgEl("text", { x: at + 6, y: top + bh / 2 + 4 }, svg, fmt(total) + " (" + pct(r.share) + ")"); }
        });
    }

    // One tile per area of the dictionary, grouped under the given countries (matched on the first
    // letter of the ONS codes) and shaded by value; buttons zoom the tile SVG.
    function tileMap(divId, dim, countries, regions, dict, o)
    {
        var c = prepare(divId, dim);
        if (!c) { return; }
        var areas = Object.keys(dict || {}).map(function (k) { var r = dict[k]; return r && { code: r.areaONSCode || k, rec: r, v: Number(o.value(r)) || 0 }; })
            .filter(function (a) { return a; }).sort(function (a, b) { return String(a.rec.areaName).localeCompare(String(b.rec.areaName)); });
        if (!areas.length) { return noData(c); }
        var groups = (countries || []).filter(function (ct) { return ct && ct.onsCode; }).map(function (ct)
        {
            var regs = (regions || []).filter(function (r) { return r && r.countryID === ct.id; }).map(function (r) { return r.name; });
            return { name: ct.name + (regs.length ? " (" + regs.join(", ") + ")" : ""), letter: ct.onsCode.charAt(0), areas: [] };
        });
        var other = { name: groups.length ? "Other areas" : "", areas: [] };
        areas.forEach(function (a)
        {
            var g = groups.filter(function (gr) { return gr.letter === a.code.charAt(0); })[0] || other;
            g.areas.push(a);
        });
        groups = groups.concat([other]).filter(function (g) { return g.areas.length; });
        var lo = Math.min.apply(null, areas.map(function (a) { return a.v; })), hi = Math.max.apply(null, areas.map(function (a) { return a.v; }));
        var pad = 8, gap = 4, cols = Math.max(1, Math.floor((c.width - 2 * pad + gap) / 124)), tw = (c.width - 2 * pad - (cols - 1) * gap) / cols, th = 44;
        var yPos = 40, layout = [];
        groups.forEach(function (g)
        {
            if (g.name) { layout.push({ head: g.name, y: yPos + 14 }); yPos += 22; }
            g.areas.forEach(function (a, i) { layout.push({ a: a, x: pad + (i % cols) * (tw + gap), y: yPos + Math.floor(i / cols) * (th + gap) }); });
            yPos += Math.ceil(g.areas.length / cols) * (th + gap) + 10;
        });
        var zoom = document.createElement("div"), box = document.createElement("div"), scale = 1;
        zoom.className = "bdv-zoom";
        box.style.cssText = "overflow:auto;max-height:" + Math.max(300, Math.round(((dim && dim.height) || window.innerHeight) * 0.75)) + "px";
        c.div.appendChild(zoom);
        c.div.appendChild(box);
        var svg = newSvg({ div: box }, c.width, yPos);
        [["zoom-in-btn", "+", 1.25, "Zoom in"], ["zoom-out-btn", "\u2212", 0.8, "Zoom out"]].forEach(function (b)
        {
            var btn = document.createElement("button"), sym = document.createElement("span");
            btn.id = b[0]; btn.type = "button"; btn.title = b[3];
            sym.id = b[0] + "-symbol"; sym.textContent = b[1];
            btn.appendChild(sym);
            btn.addEventListener("click", function ()
            {
                scale = Math.min(4, Math.max(1, scale * b[2]));
                svg.setAttribute("width", c.width * scale);
                svg.setAttribute("height", yPos * scale);
            });
            zoom.appendChild(btn);
        });
        var grad = svgEl("linearGradient", { id: divId + "_scale" }, svgEl("defs", {}, svg));
        svgEl("stop", { offset: 0, "stop-color": shade(0) }, grad);
        svgEl("stop", { offset: 1, "stop-color": shade(1) }, grad);
        svgEl("text", { x: pad, y: 22 }, svg, o.legend + ": " + o.show(lo));
        var gx = pad + 16 + (o.legend.length + o.show(lo).length) * 6.5;
        svgEl("rect", { x: gx, y: 10, width: 120, height: 14, fill: "url(#" + divId + "_scale)" }, svg);
        svgEl("text", { x: gx + 126, y: 22 }, svg, o.show(hi));
        layout.forEach(function (t)
        {
            if (t.head) { return svgEl("text", { x: pad, y: t.y, "font-weight": "bold" }, svg, t.head); }
            var f = hi > lo ? (t.a.v - lo) / (hi - lo) : 1, mark = o.mark ? o.mark(t.a.rec) : null;
            var g = svgEl("g", { opacity: mark === false ? 0.3 : 1 }, svg);
            svgEl("rect", { x: t.x, y: t.y, width: tw, height: th, rx: 3, fill: shade(f), stroke: mark ? "#f2a541" : "none", "stroke-width": 3, "class": "bdv-hover" }, g);
            var name = String(t.a.rec.areaName || t.a.code), chars = Math.floor((tw - 8) / 6.2), fill = f > 0.5 ? "#fff" : "#1b1b1b";
            svgEl("text", { x: t.x + 4, y: t.y + 17, fill: fill, "font-size": 11 }, g, name.length > chars ? name.slice(0, chars - 1) + "\u2026" : name);
            svgEl("text", { x: t.x + 4, y: t.y + 34, fill: fill, "font-size": 11, "font-weight": "bold" }, g, o.show(t.a.v));
            svgEl("title", {}, g, name + " (" + t.a.code + ")\n" + o.hover(t.a.rec));
        });
    }

    function shade(f)
    {
        var a = [230, 242, 234], b = [11, 110, 79];
        return "rgb(" + a.map(function (v, i) { return Math.round(v + (b[i] - v) * f); }).join(",") + ")";
    }

    // ---- Timelines ------------------------------------------------------------------------------

    window.GenerateInstallationTimelineChart = function (records, dim)
    {
        records = records || {};
        lineChart("installation_timeline_chart_dataviz", dim, records.monthlyInstallationTimelineRecords, records.yearlyInstallationTimelineRecords,
            { height: 280, colour: COLOURS[0], label: "installations", yearLabel: "total", value: function (p) { return p.installationCount; } });
    };

    window.GenerateActiveInstallersTimelineChart = function (records, dim)
    {
        records = records || {};
        lineChart("active_installers_timeline_chart_dataviz", dim, records.monthlyActiveInstallerRecords, records.yearlyActiveInstallerRecords,
            { height: 500, colour: COLOURS[2], label: "active contractors", yearLabel: "figure", value: function (p) { return p.installerCount; } });
    };

    window.GenerateNewInstallersChart = function (records, dim)
    {
        records = records || {};
        lineChart("new_installers_timeline_chart_dataviz", dim, records.monthlyNewInstallerRecords, records.yearlyNewInstallerRecords,
            { height: 500, colour: COLOURS[1], label: "new contractors", yearLabel: "total", value: function (p) { return p.installerCount; } });
    };

    window.GenerateAverageInstallationCostsChart = function (records, dim)
    {
        records = records || {};
        lineChart("average_installation_costs_chart_dataviz", dim, records.monthlyInstallationsInstallCostAverageRecords, records.yearlyInstallationsInstallCostAverageAndAverageCostPerKwRecords,
            { height: 500, colour: COLOURS[0], money: true, label: "average installation cost", yearLabel: "average", value: function (p) { return p.averageInstallationCost; }, yearValue: function (r) { return r.averageInstallationCost; } });
    };

    window.GenerateAverageCostPerKWChart = function (records, dim)
    {
        records = records || {};
        lineChart("average_cost_per_kw_chart_dataviz", dim, records.monthlyAverageCostPerKwRecords, records.yearlyInstallationsInstallCostAverageAndAverageCostPerKwRecords,
            { height: 500, colour: COLOURS[3], money: true, label: "average cost per kW", yearLabel: "average", value: function (p) { return p.averageCostPerKw; }, yearValue: function (r) { return r.averageCostPerKw; } });
    };

    // ---- Bars -----------------------------------------------------------------------------------

    window.GenerateTechnologyBreakdownChart = function (records, dim)
    {
        barChart("technology_breakdown_chart_dataviz", dim, list(records).map(function (r)
        {
            return { label: r.technologyTypeName, parts: [r.installationCount], share: r.installationPercentage };
        }), ["Installations"], { height: 500 });
    };

    function bucketChart(divId, records, dim, fields, keys)
    {
        barChart(divId, dim, list(records).map(function (r)
        {
            return { label: r.technology, parts: fields.map(function (f) { return r[f]; }) };
        }), keys, { shares: true });
    }

    window.GenerateInstallationPropertyTypesChart = function (records, dim)
    {
        bucketChart("installation_property_type_chart_dataviz", records, dim, ["detached", "semiDetached", "terraced", "flatOrApartment", "other"],
            ["Detached", "Semi-detached", "Terraced", "Flat or apartment", "Other"]);
    };

    window.GenerateInstallationTenureTypesChart = function (records, dim)
    {
        bucketChart("installation_tenure_type_chart_dataviz", records, dim, ["livingRentFree", "ownerOccupier", "privateRented", "socialRented"],
            ["Living rent free", "Owner occupier", "Private rented", "Social rented"]);
    };

    // ---- Maps -----------------------------------------------------------------------------------

    // Uptake filter n: measure n-1 >> 1, odd n marks lower than the area type average, even higher.
    var UPTAKE_MEASURES = [
        ["GDHI", function (r) { return r.gdhi; }, function (r) { return r.areaTypeAverageGDHI; }],
        ["Fuel poverty", function (r) { return r.fuelPovertyPercentage; }, function (r) { return r.areaTypeAverageFuelPovertyPercentage; }],
        ["Off gas grid", function (r) { return r.offGasGridPercentage; }, function (r) { return r.areaTypeAverageOffGasGridPercentage; }],
        ["Rural households", function (r) { return r.urbanPercentage == null ? null : 100 - r.urbanPercentage; },
            function (r) { return r.areaTypeAverageUrbanPercentage == null ? null : 100 - r.areaTypeAverageUrbanPercentage; }]
    ];

    window.GenerateInstallationUptakeMap = function (countries, regions, dict, uptakeFilter, dim)
    {
        var measure = uptakeFilter >= 1 && uptakeFilter <= 8 ? UPTAKE_MEASURES[(uptakeFilter - 1) >> 1] : null, higher = uptakeFilter % 2 === 0;
        tileMap("installation_uptake_map_dataviz", dim, countries, regions, dict, {
            legend: "Share of households with an installation", value: function (r) { return r.installationPercentage; }, show: pct,
            hover: function (r)
            {
                return "Installations: " + fmt(r.installationCount) + "\nShare of households: " + pct(r.installationPercentage) +
                    (measure ? "\n" + measure[0] + ": " + fmt(measure[1](r)) + " (area type average " + fmt(measure[2](r)) + ")" : "");
            },
            mark: measure && function (r)
            {
                var v = measure[1](r), avg = measure[2](r);
                return v != null && avg != null && (higher ? v > avg : v < avg);
            }
        });
    };

    function installersMap(divId, countries, regions, dict, dim)
    {
        tileMap(divId, dim, countries, regions, dict, {
            legend: "Contractors", value: function (r) { return r.installersCount; }, show: function (v) { return fmt(v); },
            hover: function (r) { return "Contractors: " + fmt(r.installersCount); }
        });
    }

    window.GenerateNewInstallersDistributionMap = function (countries, regions, dict, dim) { installersMap("installers_map_dataviz", countries, regions, dict, dim); };
    window.GenerateNewInstallersInstallationAreasMap = function (countries, regions, dict, dim) { installersMap("installers_installation_areas_map_dataviz", countries, regions, dict, dim); };

    // ---- Downloads ------------------------------------------------------------------------------

    function saveBlob(blob, fileName)
    {
        var url = URL.createObjectURL(blob), a = document.createElement("a");
        a.href = url;
        a.download = fileName;
        a.style.display = "none";
        document.body.appendChild(a);
        a.click();
        a.remove();
        setTimeout(function () { URL.revokeObjectURL(url); }, 1000);
    }

    // The type comes from the file name: some callers misspell the mime type.
    window.DownloadCSVFile = function (fileName, mimeType, bytes)
    {
        if (typeof bytes === "string") { bytes = Uint8Array.from(atob(bytes), function (ch) { return ch.charCodeAt(0); }); }
        var name = String(fileName || "download"), ext = name.split(".").pop().toLowerCase();
        var type = ext === "zip" ? "application/zip" : ext === "csv" ? "text/csv;charset=utf-8" : "application/octet-stream";
        saveBlob(new Blob([bytes || new Uint8Array(0)], { type: type }), name);
    };

    function listText(items, noun)
    {
        items = (items || []).filter(function (i) { return i; });
        return items.length > 4 ? items.length + " " + noun : items.map(function (i) { return i.name; }).join(", ");
    }

    function filterLines(fs)
    {
        if (!fs) { return []; }
        var month = function (m) { return m && m.name ? m.name + " " : ""; };
        var loc = [listText(fs.countries, "countries"), listText(fs.regions, "regions"), listText(fs.localAuthorities, "local authorities")]
            .filter(function (s) { return s; }).join("; ");
        return [
            "Dates: " + month(fs.startMonth) + (fs.startYear || "") + " to " + month(fs.endMonth) + (fs.endYear || ""),
            "Technologies: " + (listText(fs.technologies, "technologies") || "All"),
            "Installation types: " + (listText(fs.installationTypes, "installation types") || "All"),
            "Location: " + (loc || "All")
        ];
    }

    function svgImage(svg, colour)
    {
        var vb = (svg.getAttribute("viewBox") || "").split(" ").map(Number), rect = svg.getBoundingClientRect();
        var w = vb[2] || rect.width, h = vb[3] || rect.height, copy = svg.cloneNode(true);
        copy.setAttribute("xmlns", NS);
        copy.setAttribute("width", w);
        copy.setAttribute("height", h);
        copy.style.color = colour;
        return new Promise(function (resolve)
        {
            var img = new Image();
            img.onload = function () { resolve({ img: img, w: w, h: h }); };
            img.onerror = function () { resolve(null); };
            img.src = "data:image/svg+xml;charset=utf-8," + encodeURIComponent(new XMLSerializer().serializeToString(copy));
        });
    }

    // Saves a PNG of the element: title, its SVGs (or table text), then the applied filters.
    window.ConvertVisualisation = function (fileName, elementId, decorationIds, isLightTheme, filterSettings)
    {
        var root = document.getElementById(elementId);
        if (!root) { return Promise.resolve(); }
        var hidden = [];
        (decorationIds || []).forEach(function (id)
        {
            root.querySelectorAll('[id="' + id + '"]').forEach(function (e) { hidden.push([e, e.style.display]); e.style.display = "none"; });
        });
        var fg = isLightTheme ? "#1b1b1b" : "#f2f2f2", bg = isLightTheme ? "#ffffff" : "#1f2a30";
        var holder = document.getElementById(elementId + "_title_holder");
        var title = holder ? holder.innerText.split("\n").map(function (s) { return s.trim(); }).filter(function (s) { return s; }) : [];
        var visible = function (e) { var r = e.getBoundingClientRect(); return r.width > 80 && r.height > 40 && !e.closest("button"); };
        var svgs = Array.prototype.filter.call(root.querySelectorAll("svg"), visible);
        var rows = svgs.length ? [] : Array.prototype.map.call(root.querySelectorAll("table tr"), function (tr)
        {
            return Array.prototype.map.call(tr.children, function (td) { return td.innerText.trim(); });
        });
        var pending = svgs.map(function (s) { return svgImage(s, fg); });
        hidden.forEach(function (h) { h[0].style.display = h[1]; });
        return Promise.all(pending).then(function (images)
        {
            images = images.filter(function (i) { return i; });
            var lines = filterLines(filterSettings), pad = 20;
            var width = Math.max(800, Math.max.apply(null, images.map(function (i) { return i.w + 2 * pad; }).concat([0])));
            var height = pad + title.length * 28 + images.reduce(function (s, i) { return s + i.h + 10; }, 0) + rows.length * 22 + lines.length * 20 + 2 * pad;
            var canvas = document.createElement("canvas"), ctx = canvas.getContext("2d");
            canvas.width = width * 2;
            canvas.height = height * 2;
            ctx.scale(2, 2);
            ctx.fillStyle = bg;
            ctx.fillRect(0, 0, width, height);
            ctx.fillStyle = fg;
            var y = pad;
            title.forEach(function (t, i) { ctx.font = (i ? "" : "bold ") + (i ? 16 : 20) + "px sans-serif"; y += 28; ctx.fillText(t, pad, y - 8); });
            images.forEach(function (i) { ctx.drawImage(i.img, pad, y, i.w, i.h); y += i.h + 10; });
            ctx.font = "14px sans-serif";
            var colW = rows.length ? (width - 2 * pad) / Math.max.apply(null, rows.map(function (r) { return r.length || 1; })) : 0;
            rows.forEach(function (r) { y += 22; r.forEach(function (cell, ci) { ctx.fillText(cell.slice(0, Math.floor(colW / 8)), pad + ci * colW, y); }); });
            y += pad;
            ctx.font = "13px sans-serif";
            lines.forEach(function (l) { y += 20; ctx.fillText(l, pad, y); });
            return new Promise(function (resolve)
            {
                canvas.toBlob(function (blob) { saveBlob(blob, fileName + ".png"); resolve(); }, "image/png");
            });
        });
    };
})();
