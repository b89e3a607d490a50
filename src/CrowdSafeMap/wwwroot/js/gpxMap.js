// The /gpxmap page's map: a Leaflet map with OpenStreetMap tiles, and the track of a GPX file on it.
window.gpxMap = (() => {
    let map, track;

    return {
        loadMap(mapElementId) {
            map = L.map(mapElementId).setView([0, 0], 2);
            L.tileLayer('https://tile.openstreetmap.org/{z}/{x}/{y}.png', {
                maxZoom: 19,
                attribution: '&copy; OpenStreetMap contributors'
            }).addTo(map);
        },

        // With a template, clicking the point at index i shows frame i + 1 in the page's 360 viewer,
        // {0} replaced by that number as 8 digits.
        plotGpxData(gpxText, imageUrlTemplate) {
            const gpx = new DOMParser().parseFromString(gpxText, 'application/xml');
            const points = Array.from(gpx.getElementsByTagName('trkpt'),
                point => [parseFloat(point.getAttribute('lat')), parseFloat(point.getAttribute('lon'))]);

            track?.remove();
            track = L.layerGroup().addTo(map);
            if (points.length === 0) return;

            L.polyline(points, { color: '#3949ab' }).addTo(track);
            points.forEach((point, i) => {
                const marker = L.circleMarker(point, { radius: 5, color: '#d81b60' }).addTo(track);
                if (imageUrlTemplate) {
                    const frame = String(i + 1).padStart(8, '0');
                    marker.on('click', () => window.initializeThreeJs('threejsCanvas', imageUrlTemplate.replace('{0}', frame)));
                }
            });
            map.fitBounds(points);
        }
    };
})();
