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

    // Window size

    function reportDimensions()
    {
        if (window.DotNet && DotNet.invokeMethodAsync)
        {
            DotNet.invokeMethodAsync(ASSEMBLY, "UpdateBrowserDimensions", window.innerWidth, window.innerHeight)
                .catch(e => console.warn("UpdateBrowserDimensions failed", e));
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

    // Shared drawing helpers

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

    function list(x) { return Array.isArray(x) ? x.filter(r => r) : []; }

    function pct(v) { return (Number(v) || 0).toFixed(2) + "%"; }

    // Clears the div and returns it with its drawing width (the div's, within the window width) and
    // height (the div's own or the given one), or null when the div is absent.
    function prepare(divId, dim, height)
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
        return { div: div, width: Math.max(280, Math.min(div.clientWidth || winW * 0.8, winW)), height: parseInt(div.style.height, 10) || height };
    }

    function newSvg(parent, w, h)
    {
        return svgEl("svg", { width: w, height: h, viewBox: "0 0 " + w + " " + h, "font-family": "sans-serif", "font-size": 12, fill: "currentColor" }, parent);
    }

    function noData(c) { c.div.textContent = "There are no records to show for the filters selected."; }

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
        var pts = list(monthly).map(p => ({ d: toDate(p && p.date), v: Number(p && p[o.field]) || 0 }))
            .filter(p => p.d).sort((a, b) => a.d - b.d);
        if (!pts.length) { return noData(c); }
        var m = { l: o.money ? 70 : 60, r: 32, t: 14, b: 34 }, w = c.width - m.l - m.r, h = c.height - m.t - m.b;
        var svg = newSvg(c.div, c.width, c.height);
        var t0 = pts[0].d, t1 = pts[pts.length - 1].d, span = (t1 - t0) || 1;
        var x = d => m.l + (pts.length > 1 ? (d - t0) / span * w : w / 2);
        var max = niceMax(Math.max(...pts.map(p => p.v)));
        var y = v => m.t + h - v / max * h;
        for (var i = 0; i <= 4; i++)
        {
            var yv = y(max * i / 4);
            svgEl("line", { x1: m.l, x2: m.l + w, y1: yv, y2: yv, stroke: "#999", "stroke-opacity": 0.3 }, svg);
            svgEl("text", { x: m.l - 6, y: yv + 4, "text-anchor": "end" }, svg, fmt(max * i / 4, o.money));
        }
        var months = (t1.getFullYear() - t0.getFullYear()) * 12 + t1.getMonth() - t0.getMonth();
        // Month ticks, or January ticks labelled by year over more than two years.
        var byYear = months > 24, step = Math.ceil((months + 1) / Math.max(1, Math.floor(w / 70))), ticks = [];
        step = byYear ? Math.ceil(step / 12) * 12 : step;
        for (var k = byYear ? (12 - t0.getMonth()) % 12 : 0; k <= months; k += step)
        {
            var d = new Date(t0.getFullYear(), t0.getMonth() + k, 1);
            ticks.push([d, (byYear ? "" : MONTHS[d.getMonth()] + " ") + d.getFullYear()]);
        }
        svgEl("line", { x1: m.l, x2: m.l + w, y1: m.t + h, y2: m.t + h, stroke: "currentColor" }, svg);
        ticks.forEach(function (t)
        {
            svgEl("line", { x1: x(t[0]), x2: x(t[0]), y1: m.t + h, y2: m.t + h + 5, stroke: "currentColor" }, svg);
            svgEl("text", { x: x(t[0]), y: m.t + h + 18, "text-anchor": "middle" }, svg, t[1]);
        });
        var path = pts.map((p, j) => (j ? "L" : "M") + x(p.d).toFixed(1) + "," + y(p.v).toFixed(1)).join("");
        svgEl("path", { d: path + "L" + x(t1) + "," + y(0) + "L" + x(t0) + "," + y(0) + "Z", fill: o.colour, "fill-opacity": 0.12, stroke: "none" }, svg);
        svgEl("path", { d: path, fill: "none", stroke: o.colour, "stroke-width": 2 }, svg);
        var step = pts.length > 1 ? w / (pts.length - 1) : w;
        pts.forEach(function (p)
        {
            var g = svgEl("g", { "class": "bdv-pt" }, svg), yv = yearly ? yearly[p.d.getFullYear()] : null;
            svgEl("rect", { x: x(p.d) - step / 2, y: m.t, width: step, height: h, fill: "transparent" }, g);
            svgEl("circle", { cx: x(p.d), cy: y(p.v), r: 3, fill: o.colour, opacity: pts.length > 40 ? 0 : 1 }, g);
            svgEl("title", {}, g, MONTHS[p.d.getMonth()] + " " + p.d.getFullYear() + ": " + fmt(p.v, o.money) + " " + o.label +
                (yv != null ? "\n" + p.d.getFullYear() + " " + o.yearLabel + ": " + fmt(typeof yv === "object" ? yv[o.field] : yv, o.money) : ""));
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
        var svg = newSvg(c.div, c.width, h + m.t + m.b);
        var totals = rows.map(r => r.parts.reduce((s, p) => s + (Number(p) || 0), 0));
        var max = o.shares ? 100 : niceMax(Math.max(...totals));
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
        var areas = Object.keys(dict || {}).filter(k => dict[k]).map(k => ({ code: String(dict[k].areaONSCode || k), rec: dict[k], v: Number(dict[k][o.field]) || 0 }))
            .sort((a, b) => String(a.rec.areaName).localeCompare(b.rec.areaName));
        if (!areas.length) { return noData(c); }
        var groups = list(countries).filter(ct => ct.onsCode).map(function (ct)
        {
            var regs = list(regions).filter(r => r.countryID === ct.id).map(r => r.name);
            return { name: ct.name + (regs.length ? " (" + regs.join(", ") + ")" : ""), areas: areas.filter(a => a.code[0] === ct.onsCode[0]) };
        });
        var rest = areas.filter(a => !groups.some(g => g.areas.indexOf(a) >= 0));
        groups = groups.concat([{ name: groups.length ? "Other areas" : "", areas: rest }]).filter(g => g.areas.length);
        var lo = Math.min(...areas.map(a => a.v)), hi = Math.max(...areas.map(a => a.v));
        var pad = 8, gap = 4, cols = Math.max(1, Math.floor((c.width - 2 * pad + gap) / 124)), tw = (c.width - 2 * pad - (cols - 1) * gap) / cols, th = 44;
        var zoom = document.createElement("div"), box = document.createElement("div"), scale = 1, yPos = 40;
        zoom.className = "bdv-zoom";
        box.style.cssText = "overflow:auto;max-height:" + Math.max(300, Math.round(((dim && dim.height) || window.innerHeight) * 0.75)) + "px";
        c.div.appendChild(zoom);
        c.div.appendChild(box);
        var svg = newSvg(box, c.width, 0);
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
        svgEl("text", { x: pad, y: 22 }, svg, o.show(lo));
        svgEl("rect", { x: pad + 60, y: 10, width: 120, height: 14, fill: "url(#" + divId + "_scale)" }, svg);
        svgEl("text", { x: pad + 186, y: 22 }, svg, o.show(hi) + "   " + o.legend);
        groups.forEach(function (g)
        {
            if (g.name) { svgEl("text", { x: pad, y: yPos + 14, "font-weight": "bold" }, svg, g.name); yPos += 22; }
            g.areas.forEach(function (a, i)
            {
                var x = pad + (i % cols) * (tw + gap), y = yPos + Math.floor(i / cols) * (th + gap);
                var f = hi > lo ? (a.v - lo) / (hi - lo) : 1, mark = o.mark ? o.mark(a.rec) : null, fill = f > 0.5 ? "#fff" : "#1b1b1b";
                var t = svgEl("g", { opacity: mark === false ? 0.3 : 1 }, svg), name = String(a.rec.areaName || a.code), chars = Math.floor((tw - 8) / 6.2);
                svgEl("rect", { x: x, y: y, width: tw, height: th, rx: 3, fill: shade(f), stroke: mark ? "#f2a541" : "none", "stroke-width": 3, "class": "bdv-hover" }, t);
                svgEl("text", { x: x + 4, y: y + 17, fill: fill, "font-size": 11 }, t, name.length > chars ? name.slice(0, chars - 1) + "\u2026" : name);
                svgEl("text", { x: x + 4, y: y + 34, fill: fill, "font-size": 11, "font-weight": "bold" }, t, o.show(a.v));
                svgEl("title", {}, t, name + " (" + a.code + ")\n" + o.hover(a.rec));
            });
            yPos += Math.ceil(g.areas.length / cols) * (th + gap) + 10;
        });
        svg.setAttribute("height", yPos);
        svg.setAttribute("viewBox", "0 0 " + c.width + " " + yPos);
    }

    function shade(f)
    {
        var a = [230, 242, 234], b = [11, 110, 79];
        return "rgb(" + a.map((v, i) => Math.round(v + (b[i] - v) * f)).join(",") + ")";
    }

    // Timelines

    // Function name, div id, monthly list, yearly dictionary, value field, height, colour, hover
    // label, yearly label; a yearly entry that is a record is read by the same value field.
    [
        ["GenerateInstallationTimelineChart", "installation_timeline_chart_dataviz", "monthlyInstallationTimelineRecords", "yearlyInstallationTimelineRecords",
            "installationCount", 280, 0, "installations", "total"],
        ["GenerateActiveInstallersTimelineChart", "active_installers_timeline_chart_dataviz", "monthlyActiveInstallerRecords", "yearlyActiveInstallerRecords",
            "installerCount", 500, 2, "active contractors", "active contractors"],
        ["GenerateNewInstallersChart", "new_installers_timeline_chart_dataviz", "monthlyNewInstallerRecords", "yearlyNewInstallerRecords",
            "installerCount", 500, 1, "new contractors", "total"],
        ["GenerateAverageInstallationCostsChart", "average_installation_costs_chart_dataviz", "monthlyInstallationsInstallCostAverageRecords",
            "yearlyInstallationsInstallCostAverageAndAverageCostPerKwRecords", "averageInstallationCost", 500, 0, "average installation cost", "average"],
        ["GenerateAverageCostPerKWChart", "average_cost_per_kw_chart_dataviz", "monthlyAverageCostPerKwRecords",
            "yearlyInstallationsInstallCostAverageAndAverageCostPerKwRecords", "averageCostPerKw", 500, 3, "average cost per kW", "average"]
    ].forEach(function (t)
    {
        window[t[0]] = function (records, dim)
        {
            records = records || {};
            lineChart(t[1], dim, records[t[2]], records[t[3]],
                { field: t[4], height: t[5], colour: COLOURS[t[6]], label: t[7], yearLabel: t[8], money: t[7].indexOf("cost") >= 0 });
        };
    });

    // Bars

    window.GenerateTechnologyBreakdownChart = function (records, dim)
    {
        barChart("technology_breakdown_chart_dataviz", dim, list(records).map(r => ({ label: r.technologyTypeName, parts: [r.installationCount], share: r.installationPercentage })), ["Installations"], { height: 500 });
    };

    function bucketChart(divId, records, dim, fields, keys)
    {
        barChart(divId, dim, list(records).map(r => ({ label: r.technology, parts: fields.map(f => r[f]) })), keys, { shares: true });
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

    // Maps

    // Uptake filter n (1..8) compares measure (n - 1) >> 1 with its area type average: odd n marks
    // lower, even n higher. Rural households are 100 - the urban percentage.
    var UPTAKE_MEASURES = [["GDHI", "gdhi", "areaTypeAverageGDHI"],
        ["Fuel poverty", "fuelPovertyPercentage", "areaTypeAverageFuelPovertyPercentage"],
        ["Off gas grid", "offGasGridPercentage", "areaTypeAverageOffGasGridPercentage"],
        ["Rural households", "urbanPercentage", "areaTypeAverageUrbanPercentage", true]];

    function measureValue(r, m, i)
    {
        var v = r[m[i]];
        return v == null ? null : m[3] ? 100 - v : v;
    }

    window.GenerateInstallationUptakeMap = function (countries, regions, dict, uptakeFilter, dim)
    {
        var measure = uptakeFilter >= 1 && uptakeFilter <= 8 ? UPTAKE_MEASURES[(uptakeFilter - 1) >> 1] : null, higher = uptakeFilter % 2 === 0;
        tileMap("installation_uptake_map_dataviz", dim, countries, regions, dict, {
            legend: "Share of households with an installation", field: "installationPercentage", show: pct,
            hover: function (r)
            {
                return "Installations: " + fmt(r.installationCount) + "\nShare of households: " + pct(r.installationPercentage) +
                    (measure ? "\n" + measure[0] + ": " + fmt(measureValue(r, measure, 1)) + " (area type average " + fmt(measureValue(r, measure, 2)) + ")" : "");
            },
            mark: measure && function (r)
            {
                var v = measureValue(r, measure, 1), avg = measureValue(r, measure, 2);
                return v != null && avg != null && (higher ? v > avg : v < avg);
            }
        });
    };

    function installersMap(divId, countries, regions, dict, dim)
    {
        tileMap(divId, dim, countries, regions, dict, {
            legend: "Contractors", field: "installersCount", show: v => fmt(v),
            hover: r => "Contractors: " + fmt(r.installersCount)
        });
    }

    window.GenerateNewInstallersDistributionMap = function (countries, regions, dict, dim)
    {
        installersMap("installers_map_dataviz", countries, regions, dict, dim);
    };

    window.GenerateNewInstallersInstallationAreasMap = function (countries, regions, dict, dim)
    {
        installersMap("installers_installation_areas_map_dataviz", countries, regions, dict, dim);
    };

    // Downloads

    function saveBlob(blob, fileName)
    {
        var url = URL.createObjectURL(blob), a = document.createElement("a");
        a.href = url;
        a.download = fileName;
        document.body.appendChild(a);
        a.click();
        a.remove();
        setTimeout(() => URL.revokeObjectURL(url), 1000);
    }

    // The type comes from the file name: some callers misspell the mime type.
    window.DownloadCSVFile = function (fileName, mimeType, bytes)
    {
        var name = String(fileName || "download"), ext = name.split(".").pop().toLowerCase();
        var type = ext === "zip" ? "application/zip" : ext === "csv" ? "text/csv;charset=utf-8" : "application/octet-stream";
        saveBlob(new Blob([bytes || new Uint8Array(0)], { type: type }), name);
    };

    function listText(items, noun)
    {
        items = list(items);
        return items.length > 4 ? items.length + " " + noun : items.map(i => i.name).join(", ");
    }

    function filterLines(fs)
    {
        if (!fs) { return []; }
        var month = m => m && m.name ? m.name + " " : "";
        var loc = [listText(fs.countries, "countries"), listText(fs.regions, "regions"), listText(fs.localAuthorities, "local authorities")]
            .filter(s => s).join("; ");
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
        copy.setAttribute("width", w);
        copy.setAttribute("height", h);
        copy.style.color = colour;
        return new Promise(function (resolve)
        {
            var img = new Image();
            img.onload = () => resolve({ img: img, w: w, h: h });
            img.onerror = () => resolve(null);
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
            root.querySelectorAll('[id="' + id + '"]').forEach(e => { hidden.push([e, e.style.display]); e.style.display = "none"; });
        });
        var fg = isLightTheme ? "#1b1b1b" : "#f2f2f2", bg = isLightTheme ? "#ffffff" : "#1f2a30";
        var holder = document.getElementById(elementId + "_title_holder");
        var title = holder ? holder.innerText.split("\n").map(s => s.trim()).filter(s => s) : [];
        var visible = e => { var r = e.getBoundingClientRect(); return r.width > 80 && r.height > 40 && !e.closest("button"); };
        var svgs = Array.from(root.querySelectorAll("svg")).filter(visible);
        var rows = svgs.length ? [] : Array.from(root.querySelectorAll("table tr"), tr => Array.from(tr.children, td => td.innerText.trim()));
        var pending = svgs.map(s => svgImage(s, fg));
        hidden.forEach(h => { h[0].style.display = h[1]; });
        return Promise.all(pending).then(function (images)
        {
            images = images.filter(i => i);
            var lines = filterLines(filterSettings), pad = 20;
            var width = Math.max(800, ...images.map(i => i.w + 2 * pad));
            var height = pad + title.length * 28 + images.reduce((s, i) => s + i.h + 10, 0) + rows.length * 22 + lines.length * 20 + 2 * pad;
            var canvas = document.createElement("canvas"), ctx = canvas.getContext("2d");
            canvas.width = width;
            canvas.height = height;
            ctx.fillStyle = bg;
            ctx.fillRect(0, 0, width, height);
            ctx.fillStyle = fg;
            var y = pad;
            title.forEach((t, i) => { ctx.font = (i ? "" : "bold ") + (i ? 16 : 20) + "px sans-serif"; y += 28; ctx.fillText(t, pad, y - 8); });
            images.forEach(i => { ctx.drawImage(i.img, pad, y, i.w, i.h); y += i.h + 10; });
            ctx.font = "14px sans-serif";
            var colW = rows.length ? (width - 2 * pad) / Math.max(...rows.map(r => r.length || 1)) : 0;
            rows.forEach(r => { y += 22; r.forEach((cell, ci) => ctx.fillText(cell.slice(0, Math.floor(colW / 8)), pad + ci * colW, y)); });
            y += pad;
            ctx.font = "13px sans-serif";
            lines.forEach(l => { y += 20; ctx.fillText(l, pad, y); });
            canvas.toBlob(blob => saveBlob(blob, fileName + ".png"), "image/png");
        });
    };
})();
