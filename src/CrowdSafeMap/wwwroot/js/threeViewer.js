// The 360 viewer: a three.js renderer on a canvas, the camera inside a sphere textured with an
// equirectangular image; drag to look around. A second call for the same canvas swaps the image.
import * as THREE from '../lib/three.module.js';

const viewers = new Map();

window.initializeThreeJs = (canvasId, imageUrl) => {
    const canvas = document.getElementById(canvasId);
    let viewer = viewers.get(canvasId);
    if (viewer?.canvas !== canvas) {
        viewer = createViewer(canvas);
        viewers.set(canvasId, viewer);
    }

    const loader = new THREE.TextureLoader();
    loader.setCrossOrigin('anonymous');
    loader.load(imageUrl, texture => {
        texture.colorSpace = THREE.SRGBColorSpace;
        viewer.material.map?.dispose();
        viewer.material.map = texture;
        viewer.material.needsUpdate = true;
    });
};

function createViewer(canvas) {
    const renderer = new THREE.WebGLRenderer({ canvas, antialias: true });
    const scene = new THREE.Scene();
    const camera = new THREE.PerspectiveCamera(75, 1, 0.1, 1100);
    const geometry = new THREE.SphereGeometry(500, 60, 40);
    geometry.scale(-1, 1, 1); // the inside faces the camera
    const material = new THREE.MeshBasicMaterial();
    scene.add(new THREE.Mesh(geometry, material));

    let lon = 0, lat = 0, drag = null;
    canvas.addEventListener('pointerdown', e => {
        drag = { x: e.clientX, y: e.clientY, lon, lat };
        canvas.setPointerCapture(e.pointerId);
    });
    canvas.addEventListener('pointermove', e => {
        if (!drag) return;
        lon = drag.lon - (e.clientX - drag.x) * 0.1;
        lat = Math.max(-85, Math.min(85, drag.lat + (e.clientY - drag.y) * 0.1));
    });
    canvas.addEventListener('pointerup', () => drag = null);

    renderer.setAnimationLoop(() => {
        if (!canvas.isConnected) { // the page is gone
            renderer.setAnimationLoop(null);
            renderer.dispose();
            return;
        }
        const width = canvas.clientWidth, height = canvas.clientHeight;
        if (canvas.width !== width || canvas.height !== height) {
            renderer.setSize(width, height, false);
            camera.aspect = width / height;
            camera.updateProjectionMatrix();
        }
        const phi = THREE.MathUtils.degToRad(90 - lat), theta = THREE.MathUtils.degToRad(lon);
        camera.lookAt(Math.sin(phi) * Math.cos(theta), Math.cos(phi), Math.sin(phi) * Math.sin(theta));
        renderer.render(scene, camera);
    });
    return { canvas, material };
}
