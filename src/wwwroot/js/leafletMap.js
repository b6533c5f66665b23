// Map script for the Map page: poles, painted lines and the municipality border on a Leaflet map.
// Loaded after Leaflet 1.9.4 (global L). The C# side calls window.leafletMap.* and gets called
// back through the DotNetObjectReference handed to setDotNetHelper.
(function () {
    'use strict';

    const CONDITION_COLOURS = ['#28a745', '#fd7e14', '#dc3545']; // good, fair, needs repair
    const DASH_ARRAYS = { 0: null, 1: '10,10', 2: '2,8' };       // solid, dashed, dotted
    const SAME_POINT = 1e-6;                                      // degrees, about 10 cm

    // Everything here outlives init: CurrentStand and CurrentLine hand work over just before
    // navigating to the map page, which then creates a new map.
    const state = {
        helper: null,
        map: null,
        lineRenderer: null, // canvas: hit-tests the whole line, gaps of dashes included
        draft: null,        // layer group: points of the line being made, edit handles
        polygon: null,
        poles: {},          // id -> L.Marker
        lines: {},          // id -> { id, start, end, layer }
        halfLines: {},      // id -> start point, until createSavedLine sends the end
        pendingPole: null,  // { ids, conditions, stickCondition }
        pendingLine: null,  // { id, lineType, lineColor, condition, property, step, start, oldId, isFreeLine }
        pendingEdits: {},   // id -> [{ lat, lng, oldLat, oldLng }] for lines not drawn yet
        deferred: [],       // work that needs the next map (its page is still loading)
        saving: Promise.resolve(),
        lastView: ''
    };

    const style = document.createElement('style');
    style.textContent = [
        '.lm-pole-icon { background: none; border: none; }',
        '.lm-pole { display: grid; grid-auto-flow: column;',
        '  grid-template-columns: repeat(2, var(--lm-slot, 16px));',
        '  grid-template-rows: repeat(3, var(--lm-slot, 16px));',
        '  border: calc(var(--lm-slot, 16px) / 8 + 1px) solid; border-radius: 3px;',
        '  background: #fff; transform: translate(-50%, -50%); cursor: pointer; }',
        '.lm-pole img { width: 100%; height: 100%; object-fit: contain; display: block; }',
        '.lm-handle { background: #fff; border: 3px solid #0d6efd; border-radius: 50%; box-sizing: border-box; }',
        '.lm-buttons a { font-size: 18px; cursor: pointer; }'
    ].join('\n');
    document.head.appendChild(style);

    // ---- calls into .NET ----

    function errorText(err) {
        return (err && err.message) || String(err);
    }

    // Resolves to true when the .NET method finished, false when it failed (reported via GetError).
    function call(method, ...args) {
        const helper = state.helper;
        if (!helper) {
            console.warn('leafletMap: no .NET helper for ' + method);
            return Promise.resolve(false);
        }
        return Promise.resolve()
            .then(() => helper.invokeMethodAsync(method, ...args))
            .then(() => true, err => {
                console.error('leafletMap: ' + method + ' failed', err);
                if (method !== 'GetError') {
                    call('GetError', errorText(err));
                }
                return false;
            });
    }

    function isLive() {
        return !!state.map && document.body.contains(state.map.getContainer());
    }

    // Runs now on a live map, otherwise after the next init.
    function whenLive(job) {
        if (isLive()) {
            job();
        } else {
            state.deferred.push(job);
        }
    }

    // ---- map ----

    const ButtonsControl = L.Control.extend({
        options: { position: 'topleft', buttons: [] },
        onAdd: function () {
            const bar = L.DomUtil.create('div', 'leaflet-bar lm-buttons');
            this.options.buttons.forEach(b => {
                const a = L.DomUtil.create('a', '', bar);
                a.href = '#';
                a.title = b.title;
                a.setAttribute('role', 'button');
                a.textContent = b.text;
                L.DomEvent.on(a, 'click', e => {
                    L.DomEvent.preventDefault(e);
                    call(b.method);
                });
            });
            L.DomEvent.disableClickPropagation(bar);
            return bar;
        }
    });

    function init(elementId, lat, lng, zoom, mapType) {
        if (state.map) {
            try {
                state.map.remove();
            } catch (e) {
                console.warn('leafletMap: old map could not be removed', e);
            }
        }
        state.map = null;
        state.poles = {};
        state.lines = {};
        state.halfLines = {};
        state.polygon = null;
        state.lastView = '';

        const baseLayers = {
            RoadMap: L.tileLayer('https://{s}.tile.openstreetmap.org/{z}/{x}/{y}.png', {
                maxZoom: 22, maxNativeZoom: 19, attribution: '&copy; OpenStreetMap contributors'
            }),
            Satellite: L.tileLayer('https://server.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer/tile/{z}/{y}/{x}', {
                maxZoom: 22, maxNativeZoom: 19, attribution: 'Tiles &copy; Esri'
            })
        };
        const map = L.map(elementId, { maxZoom: 22, layers: [baseLayers[mapType] || baseLayers.RoadMap] });
        map.setView([lat, lng], Number.isFinite(zoom) && zoom > 0 ? zoom : 18);
        L.control.layers(baseLayers).addTo(map);
        new ButtonsControl({
            buttons: [
                { text: '⇄', title: 'Στήλοι / Διαγραμμίσεις', method: 'ChangeMarkers' },
                { text: '◎', title: 'Η θέση μου', method: 'GetCurrentLocation' }
            ]
        }).addTo(map);
        state.lineRenderer = L.canvas({ tolerance: 6 });
        state.draft = L.layerGroup().addTo(map);

        map.on('click', onMapClick);
        map.on('baselayerchange', e => call('ChangeMapType', e.name));
        map.on('zoomend', () => {
            scaleMarkers();
            scalePolylines();
        });
        map.on('zoomend moveend', reportView);

        state.map = map;
        scaleMarkers();
        state.deferred.splice(0).forEach(job => job());
    }

    function reportView() {
        const centre = state.map.getCenter();
        const zoom = Math.round(state.map.getZoom());
        const key = zoom + ',' + centre.lat + ',' + centre.lng;
        if (key !== state.lastView) {
            state.lastView = key;
            call('MapInfo', zoom, centre.lat, centre.lng);
        }
    }

    function setView(lat, lng, zoom) {
        if (state.map) {
            state.map.setView([lat, lng], zoom);
        }
    }

    function createExistingPolygon(points) {
        if (!state.map) return;
        if (state.polygon) {
            state.polygon.remove();
        }
        state.polygon = L.polygon(points || [], {
            color: '#0d6efd', weight: 2, fillOpacity: 0.05, interactive: false
        }).addTo(state.map);
    }

    function clearAllMarkers() {
        Object.keys(state.poles).forEach(removePole);
        Object.keys(state.lines).forEach(removeLine);
        state.halfLines = {};
        if (state.draft) {
            state.draft.clearLayers();
            if (state.pendingLine && state.pendingLine.start) {
                state.pendingLine.mark = markDraft(state.pendingLine.start);
            }
        }
    }

    function onMapClick(e) {
        if (state.pendingPole) {
            const pole = state.pendingPole;
            state.pendingPole = null;
            call('CreateStand', e.latlng.lat, e.latlng.lng, pole.ids, pole.conditions, pole.stickCondition);
        } else if (state.pendingLine) {
            addLinePoint(e.latlng, false);
        }
    }

    // ---- poles ----

    function conditionColour(condition) {
        return CONDITION_COLOURS[Number(condition)] || '#6c757d';
    }

    function svgSource(svg) {
        if (!svg) return '';
        if (svg.startsWith('data:')) return svg;
        return 'data:image/svg+xml;base64,' + btoa(unescape(encodeURIComponent(svg)));
    }

    // Six slots as in the stand editor: 1-3 down the left column, 4-6 down the right.
    function poleHtml(condition, rows) {
        let slots = '';
        for (let i = 0; i < 6; i++) {
            const src = svgSource(rows && rows[i] && rows[i].svg);
            slots += src ? '<img alt="" src="' + src.replace(/"/g, '&quot;') + '">' : '<span></span>';
        }
        return '<div class="lm-pole" style="border-color:' + conditionColour(condition) + '">' + slots + '</div>';
    }

    function addPoles(id, condition, lat, lng, rows) {
        if (!state.map) return;
        id = String(id);
        removePole(id);
        const marker = L.marker([lat, lng], {
            icon: L.divIcon({ className: 'lm-pole-icon', html: poleHtml(condition, rows), iconSize: null })
        });
        marker.on('click', () => call('GetPoleInformation', id));
        state.poles[id] = marker.addTo(state.map);
    }

    function addPole(id, condition, lat, lng) {
        addPoles(id, condition, lat, lng, []);
    }

    function removePole(id) {
        if (state.poles[id]) {
            state.poles[id].remove();
            delete state.poles[id];
        }
    }

    // Slot size in pixels, through a CSS variable so every pole, also ones added later, follows.
    function scaleMarkers() {
        if (!state.map) return;
        const zoom = state.map.getZoom();
        const slot = Math.max(5, Math.min(40, Math.round(18 * Math.pow(1.45, zoom - 18))));
        state.map.getContainer().style.setProperty('--lm-slot', slot + 'px');
    }

    function askForRemoving(id) {
        if (confirm('Θέλετε σίγουρα να διαγράψετε τον στήλο;')) {
            call('RemovePole', String(id));
        }
    }

    function makeMarkerDragable(id) {
        id = String(id);
        const marker = state.poles[id];
        if (!marker || !marker.dragging || marker.dragging.enabled()) return;
        marker.dragging.enable();
        marker.once('dragend', () => {
            // Leaflet drops the click after the release only while dragging is on.
            setTimeout(() => marker.dragging.disable(), 0);
            const p = marker.getLatLng();
            call('SetNewMarkerLocation', id, p.lat, p.lng);
        });
    }

    function setCreateSignToTrue(rows, stickCondition) {
        const ids = [];
        const conditions = [];
        for (let i = 0; i < 6; i++) {
            const row = (rows && rows[i]) || {};
            ids.push(row.id == null ? '' : String(row.id));
            conditions.push(row.condition == null ? '' : String(row.condition));
        }
        state.pendingLine = null;
        state.pendingPole = { ids, conditions, stickCondition };
    }

    // ---- lines ----

    function lineWeight() {
        return state.map ? Math.max(2, Math.min(6, Math.round(state.map.getZoom() - 14))) : 3;
    }

    function scalePolylines() {
        const weight = lineWeight();
        Object.values(state.lines).forEach(line => line.layer.setStyle({ weight }));
    }

    // Called twice per line: the start point, then the end point, which draws it.
    function createSavedLine(id, lat, lng, lineType, lineColor, condition) {
        id = String(id);
        const start = state.halfLines[id];
        if (!start) {
            state.halfLines[id] = L.latLng(lat, lng);
            return;
        }
        delete state.halfLines[id];
        drawLine(id, start, L.latLng(lat, lng), lineType, lineColor);
        applyPendingEdits(id);
    }

    function lineStyle(lineType, lineColor) {
        return { color: lineColor || '#ff0000', dashArray: DASH_ARRAYS[lineType] || null, weight: lineWeight() };
    }

    function drawLine(id, start, end, lineType, lineColor) {
        removeLine(id);
        if (!state.map) return;
        const layer = L.polyline([start, end], { ...lineStyle(lineType, lineColor), renderer: state.lineRenderer });
        layer.on('click', e => {
            // While a pole or line is being placed, the click goes on to the map as a point.
            if (state.pendingLine || state.pendingPole) return;
            L.DomEvent.stopPropagation(e);
            call('GetLineInformation', id);
        });
        layer.addTo(state.map);
        state.lines[id] = { id, start, end, layer };
    }

    function removeLine(id) {
        if (state.lines[id]) {
            state.lines[id].layer.remove();
            delete state.lines[id];
        }
    }

    function askForRemovingPolylines(id) {
        if (!confirm('Θέλετε σίγουρα να διαγράψετε τη διαγράμμιση;')) return;
        id = String(id);
        call('DeleteLine', id).then(ok => {
            if (ok) removeLine(id);
        });
    }

    function setCreateLineToTrue(id, lineType, lineColor, condition, property) {
        state.pendingPole = null;
        state.pendingLine = { id: String(id), lineType, lineColor, condition, property, step: 'start', start: null };
    }

    function createExtendedLine(oldId, newId, lineType, lineColor, condition, property, isFreeLine) {
        // CurrentLine calls this with (newId, lineType, lineColor, condition, property) and then
        // gives both points through createLine: that is a plain two-point line.
        if (arguments.length <= 5) {
            setCreateLineToTrue.apply(null, arguments);
            return;
        }
        state.pendingPole = null;
        state.pendingLine = {
            id: String(newId), oldId: String(oldId), lineType, lineColor, condition, property,
            isFreeLine: !!isFreeLine, step: 'pickEnd', start: null
        };
    }

    function createLine(lat, lng) {
        if (!state.pendingLine) {
            console.warn('leafletMap.createLine: no line is being made');
            return;
        }
        addLinePoint(L.latLng(lat, lng), true);
    }

    // Steps: 'start' -> 'end' for a new line; 'pickEnd' -> 'end' for a free extension;
    // 'pickEnd' -> 'length' -> 'extending' (waiting for ExtendLine's createLine) otherwise.
    // A point from createLine always ends the line, except as the first point.
    function addLinePoint(latlng, fromScript) {
        const p = state.pendingLine;
        if (p.step === 'start') {
            p.start = latlng;
            p.step = 'end';
            p.mark = markDraft(latlng);
        } else if (p.step === 'pickEnd') {
            const old = state.lines[p.oldId];
            if (!old) {
                state.pendingLine = null;
                call('GetError', 'Η γραμμή προς επέκταση δεν βρέθηκε στον χάρτη.');
                return;
            }
            p.start = latlng.distanceTo(old.start) <= latlng.distanceTo(old.end) ? old.start : old.end;
            p.step = p.isFreeLine ? 'end' : 'length';
            p.mark = markDraft(p.start);
        } else if ((p.step === 'length' || p.step === 'extending') && !fromScript) {
            // Another click before the answer asks again; the first answer completes the line.
            p.step = 'extending';
            call('ExtendLine', p.oldId, p.start.distanceTo(latlng), p.start.lat, p.start.lng).then(ok => {
                if (!ok && state.pendingLine === p) state.pendingLine = null;
            });
        } else if (p.step === 'end' || fromScript) {
            finishLine(p, latlng);
        }
    }

    function finishLine(p, end) {
        state.pendingLine = null;
        const start = p.start;
        whenLive(() => {
            // Shown until the call returns; the saved line then comes back through createSavedLine.
            const preview = L.polyline([start, end], { ...lineStyle(p.lineType, p.lineColor), interactive: false });
            state.draft.addLayer(preview);
            call('CreateLines', p.id, start.lat, start.lng, end.lat, end.lng,
                p.lineType, p.lineColor, p.property, p.condition).then(() => {
                preview.remove();
                if (p.mark) p.mark.remove();
            });
        });
    }

    function markDraft(latlng) {
        if (!isLive()) return null;
        return L.circleMarker(latlng, { radius: 6, color: '#0d6efd', interactive: false }).addTo(state.draft);
    }

    // Saves run one after another, so sequential edits of one line reach the server in order.
    function saveLine(line) {
        const s = line.start;
        const e = line.end;
        state.saving = state.saving.then(() =>
            call('UpdateLinesLength', line.id, s.lat, s.lng, e.lat, e.lng, null, null, null, null, null));
        return state.saving;
    }

    function editFirstLine(id) {
        id = String(id);
        const line = state.lines[id];
        if (!line || !isLive()) return;
        state.draft.clearLayers();
        const icon = L.divIcon({ className: 'lm-handle', iconSize: [18, 18] });
        ['start', 'end'].forEach(which => {
            const handle = L.marker(line[which], { draggable: true, icon, zIndexOffset: 1000 });
            const follow = () => {
                const current = state.lines[id];
                if (current) moveEnd(current, which, handle.getLatLng());
                return current;
            };
            handle.on('drag', follow);
            handle.on('dragend', () => {
                const current = follow();
                if (current) saveLine(current);
            });
            state.draft.addLayer(handle);
        });
    }

    function samePoint(latlng, lat, lng) {
        return Math.abs(latlng.lat - lat) < SAME_POINT && Math.abs(latlng.lng - lng) < SAME_POINT;
    }

    // Moves the end of line id standing at (oldLat, oldLng), or its end point when those are
    // left out, to (lat, lng). Waits for the line to be drawn if it is not on the map yet.
    function EditLine(id, lat, lng, oldLat, oldLng) {
        id = String(id);
        const edit = { lat, lng, oldLat, oldLng };
        if (isLive() && state.lines[id]) {
            applyEdit(state.lines[id], edit);
        } else {
            (state.pendingEdits[id] = state.pendingEdits[id] || []).push(edit);
        }
    }

    function applyPendingEdits(id) {
        const edits = state.pendingEdits[id];
        if (!edits) return;
        delete state.pendingEdits[id];
        edits.forEach(edit => applyEdit(state.lines[id], edit));
    }

    function applyEdit(line, edit) {
        let which = 'end';
        if (edit.oldLat != null && edit.oldLng != null) {
            which = samePoint(line.end, edit.oldLat, edit.oldLng) ? 'end'
                : samePoint(line.start, edit.oldLat, edit.oldLng) ? 'start' : null;
            if (!which) {
                call('GetError', 'Το άκρο της γραμμής που ζητήθηκε δεν βρέθηκε.');
                return;
            }
        }
        moveEnd(line, which, edit);
        saveLine(line);
    }

    function moveEnd(line, which, point) {
        line[which] = L.latLng(point.lat, point.lng);
        line.layer.setLatLngs([line.start, line.end]);
    }

    window.leafletMap = {
        setDotNetHelper: ref => { state.helper = ref; },
        findScreenSize: () => window.innerWidth,
        init,
        setView,
        createExistingPolygon,
        clearAllMarkers,
        addPoles,
        addPole,
        scaleMarkers,
        scalePolylines,
        askForRemoving,
        makeMarkerDragable,
        setCreateSignToTrue,
        createSavedLine,
        askForRemovingPolylines,
        setCreateLineToTrue,
        createLine,
        createExtendedLine,
        editFirstLine,
        EditLine
    };
})();
