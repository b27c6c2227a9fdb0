// NorriLor help: the page side of NorriLorJs.cs (window.norriLor.*).
// Help anchors are <span style="display:contents" data-help-anchor="id">, so every lookup
// works on the span's element children, never on the span itself (it has no box).
// Elements inside [data-help-ignore] (the help panel, the guide box) are never picked,
// recorded or inspected.
(function () {
    'use strict';

    const SESSION_KEY = 'norrilor.guide';

    // ---- anchors ------------------------------------------------------------------

    function anchorSpans(id) {
        return Array.from(document.querySelectorAll('[data-help-anchor]'))
            .filter(s => s.getAttribute('data-help-anchor') === id);
    }

    /** The boxed elements of an anchor: the first child elements that have a size. */
    function anchorElements(id) {
        const out = [];
        for (const span of anchorSpans(id)) {
            for (const child of boxedChildren(span)) out.push(child);
        }
        return out;
    }

    function boxedChildren(el) {
        const out = [];
        for (const child of el.children) {
            if (getComputedStyle(child).display === 'contents') out.push(...boxedChildren(child));
            else out.push(child);
        }
        return out;
    }

    function visible(el) {
        const r = el.getBoundingClientRect();
        return r.width > 0 || r.height > 0;
    }

    /** The first visible element of an anchor, or by element id. */
    function anchorElement(id) {
        const el = anchorElements(id).find(visible);
        if (el) return el;
        const byId = document.getElementById(id);
        return byId && visible(byId) ? byId : null;
    }

    function rectOf(elements) {
        let x1 = Infinity, y1 = Infinity, x2 = -Infinity, y2 = -Infinity;
        for (const el of elements) {
            const r = el.getBoundingClientRect();
            if (r.width === 0 && r.height === 0) continue;
            x1 = Math.min(x1, r.left); y1 = Math.min(y1, r.top);
            x2 = Math.max(x2, r.right); y2 = Math.max(y2, r.bottom);
        }
        return x1 === Infinity ? null : { x: x1, y: y1, width: x2 - x1, height: y2 - y1 };
    }

    function ignored(el) {
        return !!(el && el.closest && el.closest('[data-help-ignore]'));
    }

    function text(el) {
        const t = (el.getAttribute && (el.getAttribute('aria-label') || el.getAttribute('title'))) || el.innerText || el.textContent || '';
        return t.replace(/\s+/g, ' ').trim().slice(0, 80);
    }

    const FIELD_SELECTOR = 'input:not([type=hidden]), textarea, select, button, a[href], [role=button], [role=tab], [role=menuitem], [role=option], [contenteditable=true]';

    function labelOf(control) {
        if (control.id) {
            const label = document.querySelector('label[for="' + CSS.escape(control.id) + '"]');
            if (label) return text(label);
        }
        const wrapping = control.closest('label');
        if (wrapping) return text(wrapping);
        const mud = control.closest('.mud-input-control');
        const mudLabel = mud && mud.querySelector('label, .mud-input-label');
        if (mudLabel) return text(mudLabel);
        return control.getAttribute('aria-label') || control.getAttribute('placeholder') || control.getAttribute('name') || text(control);
    }

    /**
     * The element a step means: the anchor's element, or inside it the field named by
     * label, button text, placeholder or name — or by its number (1-based) among the fields.
     */
    function target(anchor, field) {
        const root = anchorElement(anchor);
        if (!root || !field) return root;
        const fields = [root, ...root.querySelectorAll(FIELD_SELECTOR)].filter(e => e.matches && e.matches(FIELD_SELECTOR));
        const f = String(field).trim();
        if (/^\d+$/.test(f)) return fields[parseInt(f, 10) - 1] || root;
        const want = f.toLowerCase();
        const named = fields.find(e => labelOf(e).toLowerCase() === want)
            || fields.find(e => labelOf(e).toLowerCase().includes(want));
        if (named) return named;
        const label = Array.from(root.querySelectorAll('label')).find(l => text(l).toLowerCase().includes(want));
        if (label) return label.control || label.closest('.mud-input-control')?.querySelector('input, textarea, select') || label;
        return root;
    }

    function inputOf(el) {
        if (!el) return null;
        if (el.matches('input, textarea, select, [contenteditable=true]')) return el;
        return el.querySelector('input:not([type=hidden]), textarea, select, [contenteditable=true]');
    }

    // ---- rings -----------------------------------------------------------------------

    let ringTimer = 0;

    function clearRings() {
        document.querySelectorAll('.norrilor-ring').forEach(e => e.classList.remove('norrilor-ring'));
    }

    // ---- viewport observation ---------------------------------------------------------

    let observer = null;

    function throttled(fn, ms) {
        let queued = false;
        return function () {
            if (queued) return;
            queued = true;
            setTimeout(() => { queued = false; fn(); }, ms);
        };
    }

    // ---- guide -------------------------------------------------------------------------

    let guide = null;      // { ref, onKey, goto, onResize }
    let spot = null;       // { anchor, field, boxId, placement, el, frame }
    let watch = null;      // { anchor, kind, ref, onClick, onChange, onInput, timer }
    let record = null;     // { ref, onClick, onChange }
    let lastBox = null;    // { boxId, placement }

    function navigate(url) {
        if (window.Blazor && typeof window.Blazor.navigateTo === 'function') window.Blazor.navigateTo(url);
        else window.location.assign(url);
    }

    function placeBox(boxId, placement, rect) {
        const box = document.getElementById(boxId);
        if (!box) return;
        const gap = 12, vw = window.innerWidth, vh = window.innerHeight;
        const bw = box.offsetWidth || 340, bh = box.offsetHeight || 160;
        let x, y;
        const p = placement || 'auto';
        if (!rect) {
            x = p.endsWith('left') ? gap : p.endsWith('right') ? vw - bw - gap : (vw - bw) / 2;
            y = p.startsWith('top') ? gap : p.startsWith('bottom') ? vh - bh - gap : (vh - bh) / 2;
        } else {
            const below = rect.y + rect.height + gap, above = rect.y - bh - gap;
            const right = rect.x + rect.width + gap, left = rect.x - bw - gap;
            let side = p;
            if (side === 'auto') {
                side = vh - below >= bh ? 'bottom' : above >= 0 ? 'top' : vw - right >= bw ? 'right' : left >= 0 ? 'left' : 'center';
            }
            if (side === 'center') { x = (vw - bw) / 2; y = (vh - bh) / 2; }
            else if (side === 'left' || side === 'right') {
                x = side === 'left' ? left : right;
                y = rect.y + rect.height / 2 - bh / 2;
            } else {
                y = side.startsWith('top') ? above : below;
                x = side.endsWith('left') ? rect.x : side.endsWith('right') ? rect.x + rect.width - bw : rect.x + rect.width / 2 - bw / 2;
            }
        }
        x = Math.max(gap, Math.min(x, vw - bw - gap));
        y = Math.max(gap, Math.min(y, vh - bh - gap));
        box.style.left = Math.round(x) + 'px';
        box.style.top = Math.round(y) + 'px';
        lastBox = { boxId, placement };
    }

    function drawSpot() {
        if (!spot) return;
        const el = spot.el.isConnected ? spot.el : target(spot.anchor, spot.field);
        if (el) spot.el = el;
        const r = el && el.getBoundingClientRect();
        if (r && (r.width > 0 || r.height > 0)) {
            const pad = 4;
            Object.assign(spot.div.style, {
                display: 'block',
                left: (r.left - pad) + 'px', top: (r.top - pad) + 'px',
                width: (r.width + pad * 2) + 'px', height: (r.height + pad * 2) + 'px'
            });
            placeBox(spot.boxId, spot.placement, { x: r.left - pad, y: r.top - pad, width: r.width + pad * 2, height: r.height + pad * 2 });
        } else {
            spot.div.style.display = 'none';
        }
        spot.frame = requestAnimationFrame(drawSpot);
    }

    function spotlightOff() {
        if (!spot) return;
        cancelAnimationFrame(spot.frame);
        spot.div.remove();
        spot = null;
    }

    function unwatch() {
        if (!watch) return;
        document.removeEventListener('click', watch.onClick, true);
        document.removeEventListener('change', watch.onChange, true);
        document.removeEventListener('input', watch.onInput, true);
        clearTimeout(watch.timer);
        watch = null;
    }

    function recordOff() {
        if (!record) return;
        document.removeEventListener('click', record.onClick, true);
        document.removeEventListener('change', record.onChange, true);
        record = null;
    }

    function inAnchor(el, anchor) {
        let node = el;
        while (node) {
            const a = node.closest ? node.closest('[data-help-anchor]') : null;
            if (!a) return false;
            if (a.getAttribute('data-help-anchor') === anchor) return true;
            node = a.parentElement;
        }
        return false;
    }

    function slug(s) {
        return (s || '').toLowerCase().replace(/æ/g, 'ae').replace(/ø/g, 'oe').replace(/å/g, 'aa')
            .normalize('NFD').replace(/[\u0300-\u036f]/g, '').replace(/[^a-z0-9]+/g, '-').replace(/^-+|-+$/g, '');
    }

    let inspected = [];

    // ---- the API ------------------------------------------------------------------------

    window.norriLor = {
        measure(ids) {
            const out = [];
            for (const id of ids || []) {
                const r = rectOf(anchorElements(id));
                if (r) out.push({ id, x: r.x, y: r.y, width: r.width, height: r.height });
            }
            return out;
        },

        scrollTo(id) {
            const el = anchorElement(id) || document.getElementById(id);
            if (el) el.scrollIntoView({ behavior: 'smooth', block: 'center', inline: 'nearest' });
        },

        scrollToGroup(title) {
            const want = (title || '').trim().toLowerCase();
            const el = Array.from(document.querySelectorAll('[data-group-title], h1, h2, h3, h4'))
                .find(e => (e.getAttribute('data-group-title') || text(e)).trim().toLowerCase() === want);
            if (el) el.scrollIntoView({ behavior: 'smooth', block: 'start' });
        },

        highlight(ids) {
            clearTimeout(ringTimer);
            clearRings();
            const list = Array.isArray(ids) ? ids : [ids];
            for (const id of list) {
                if (!id) continue;
                anchorElements(id).forEach(e => e.classList.add('norrilor-ring'));
            }
            if (list.length > 0) ringTimer = setTimeout(clearRings, 4000);
        },

        openUrl(url) {
            window.open(url, '_blank', 'noopener');
        },

        makeDraggable(elementId, handleSelector) {
            const el = document.getElementById(elementId);
            if (!el || el.dataset.norrilorDraggable) return;
            el.dataset.norrilorDraggable = '1';
            const handle = (handleSelector && el.querySelector(handleSelector)) || el;
            handle.style.cursor = 'move';
            handle.addEventListener('pointerdown', down => {
                if (down.button !== 0) return;
                const r = el.getBoundingClientRect(), dx = down.clientX - r.left, dy = down.clientY - r.top;
                const move = e => {
                    el.style.position = 'fixed';
                    el.style.left = Math.max(0, e.clientX - dx) + 'px';
                    el.style.top = Math.max(0, e.clientY - dy) + 'px';
                };
                const up = () => { document.removeEventListener('pointermove', move); document.removeEventListener('pointerup', up); };
                document.addEventListener('pointermove', move);
                document.addEventListener('pointerup', up);
            });
        },

        inspect() {
            document.querySelectorAll('.norrilor-inspected').forEach(e => e.classList.remove('norrilor-inspected'));
            inspected = Array.from(document.querySelectorAll(FIELD_SELECTOR))
                .filter(e => !ignored(e) && visible(e));
            return inspected.map((e, i) => {
                const dialog = e.closest('.mud-dialog, [role=dialog]');
                const scroller = e.closest('.mud-drawer, .mud-table-container, .mud-tabs');
                const label = labelOf(e);
                return {
                    n: i + 1,
                    tag: e.tagName.toLowerCase(),
                    text: label,
                    suggestion: slug(label),
                    area: dialog ? 'dialog' : 'side',
                    inside: scroller ? (scroller.getAttribute('aria-label') || scroller.className.split(' ')[0]) : ''
                };
            });
        },

        flashInspected(n) {
            document.querySelectorAll('.norrilor-inspected').forEach(e => e.classList.remove('norrilor-inspected'));
            const el = inspected[n - 1];
            if (!el) return;
            el.classList.add('norrilor-inspected');
            el.scrollIntoView({ behavior: 'smooth', block: 'center' });
        },

        async copyText(value) {
            try {
                await navigator.clipboard.writeText(value);
            } catch {
                const area = document.createElement('textarea');
                area.value = value;
                area.style.position = 'fixed';
                area.style.opacity = '0';
                document.body.appendChild(area);
                area.select();
                document.execCommand('copy');
                area.remove();
            }
        },

        observe(ref) {
            window.norriLor.unobserve();
            const notify = throttled(() => ref.invokeMethodAsync('OnViewportChanged').catch(() => { }), 120);
            const mutations = new MutationObserver(notify);
            mutations.observe(document.body, { childList: true, subtree: true, attributes: true, attributeFilter: ['class', 'style', 'hidden'] });
            window.addEventListener('scroll', notify, true);
            window.addEventListener('resize', notify);
            observer = { mutations, notify };
        },

        unobserve() {
            if (!observer) return;
            observer.mutations.disconnect();
            window.removeEventListener('scroll', observer.notify, true);
            window.removeEventListener('resize', observer.notify);
            observer = null;
        },

        // ---- guides ----

        guideOn(ref) {
            window.norriLor.guideOff();
            const onKey = e => { if (e.key === 'Escape') ref.invokeMethodAsync('OnEscape').catch(() => { }); };
            // GuideHost writes the page a step lives on into data-guide-goto (fresh each time): go there.
            let lastGoto = null;
            const goto = new MutationObserver(() => {
                const box = document.querySelector('[data-guide-goto]');
                const url = box && box.getAttribute('data-guide-goto');
                if (url && url !== lastGoto) { lastGoto = url; navigate(url); }
            });
            goto.observe(document.body, { subtree: true, childList: true, attributes: true, attributeFilter: ['data-guide-goto'] });
            const onResize = () => { if (!spot && lastBox) placeBox(lastBox.boxId, lastBox.placement, null); };
            document.addEventListener('keydown', onKey);
            window.addEventListener('resize', onResize);
            guide = { ref, onKey, goto, onResize };
        },

        guideOff() {
            spotlightOff();
            unwatch();
            if (!guide) return;
            document.removeEventListener('keydown', guide.onKey);
            window.removeEventListener('resize', guide.onResize);
            guide.goto.disconnect();
            guide = null;
        },

        guideSpotlight(anchor, field, boxId, placement, mask, blink) {
            spotlightOff();
            const el = target(anchor, field);
            if (!el) return false;
            el.scrollIntoView({ block: 'nearest', inline: 'nearest' });
            const div = document.createElement('div');
            div.className = 'norrilor-spotlight' + (mask ? ' norrilor-mask' : '') + (blink ? ' norrilor-blink' : '');
            div.setAttribute('data-help-ignore', '');
            document.body.appendChild(div);
            spot = { anchor, field, boxId, placement, el, div, frame: 0 };
            drawSpot();
            return true;
        },

        guideSpotlightOff() {
            spotlightOff();
        },

        guidePlaceBox(boxId, placement) {
            placeBox(boxId, placement, null);
        },

        guideClick(anchor, field) {
            const el = target(anchor, field);
            if (!el) return false;
            el.scrollIntoView({ block: 'nearest' });
            el.click();
            return true;
        },

        guideSetValue(anchor, field, value) {
            const el = inputOf(target(anchor, field));
            if (!el) return false;
            el.focus();
            if (el.isContentEditable) {
                el.textContent = value;
            } else if (el.tagName === 'SELECT') {
                const option = Array.from(el.options).find(o => o.value === value || o.text.trim() === value);
                el.value = option ? option.value : value;
            } else {
                const proto = el.tagName === 'TEXTAREA' ? HTMLTextAreaElement.prototype : HTMLInputElement.prototype;
                Object.getOwnPropertyDescriptor(proto, 'value').set.call(el, value);
            }
            el.dispatchEvent(new Event('input', { bubbles: true }));
            el.dispatchEvent(new Event('change', { bubbles: true }));
            return true;
        },

        guideWatch(anchor, kind, ref) {
            unwatch();
            const report = (k, v) => ref.invokeMethodAsync('OnTargetEvent', k, anchor, v || '').catch(() => { });
            const w = { anchor, kind, ref, timer: 0 };
            w.onClick = e => { if (kind === 'click' && inAnchor(e.target, anchor)) report('click', ''); };
            w.onChange = e => { if (kind === 'value' && inAnchor(e.target, anchor)) report('value', e.target.value); };
            w.onInput = e => {
                if (kind !== 'value' || !inAnchor(e.target, anchor)) return;
                clearTimeout(w.timer);
                const v = e.target.value;
                w.timer = setTimeout(() => report('value', v), 700);
            };
            document.addEventListener('click', w.onClick, true);
            document.addEventListener('change', w.onChange, true);
            document.addEventListener('input', w.onInput, true);
            watch = w;
        },

        guideUnwatch() {
            unwatch();
        },

        guideRecord(ref) {
            recordOff();
            const anchorOf = el => {
                const a = el && el.closest ? el.closest('[data-help-anchor]') : null;
                return a ? a.getAttribute('data-help-anchor') : null;
            };
            const r = { ref };
            r.onClick = e => {
                const el = e.target;
                if (ignored(el) || el.closest('input, textarea, select, [contenteditable=true]')) return;
                const anchor = anchorOf(el);
                if (!anchor) return;
                const control = el.closest(FIELD_SELECTOR) || el;
                ref.invokeMethodAsync('OnRecorded', 'click', anchor, labelOf(control), '').catch(() => { });
            };
            r.onChange = e => {
                const el = e.target;
                if (ignored(el)) return;
                const anchor = anchorOf(el);
                if (!anchor) return;
                ref.invokeMethodAsync('OnRecorded', 'type', anchor, labelOf(el), el.value ?? '').catch(() => { });
            };
            document.addEventListener('click', r.onClick, true);
            document.addEventListener('change', r.onChange, true);
            record = r;
        },

        guideRecordOff() {
            recordOff();
        },

        guidePersist(context, step) {
            try {
                if (!context) sessionStorage.removeItem(SESSION_KEY);
                else sessionStorage.setItem(SESSION_KEY, JSON.stringify({ context, step }));
            } catch { /* storage off: nothing to keep */ }
        },

        guideRestore() {
            try {
                const saved = JSON.parse(sessionStorage.getItem(SESSION_KEY) || 'null');
                return saved && saved.context ? { context: saved.context, step: saved.step | 0 } : null;
            } catch {
                return null;
            }
        },

        guideNavigate(url) {
            navigate(url);
        }
    };
})();
