// The host page's functions that the web services of SolvaVel call through IJSRuntime:
// files (BrowserFileHandlingService, BrowserFileDialogService), recent files, the clipboard
// (BrowserClipboardService), the project snapshot (BrowserProjectSnapshotStore, ProjectSnapshotHost),
// the html report (HtmlReport), printing (MaintenanceReportDialog) and the window title (AppState,
// wired in WebHostServices).
//
// Files go through the File System Access API where the browser has it (the opened or saved file
// stays the "current" file, and Save writes back to it); elsewhere an <input type=file> picks and
// a download saves. Recent files and the snapshot live in IndexedDB: a recent entry keeps the file
// handle, or, without the API, a copy of the file's content.
(function () {
    "use strict";

    const PROJECT_TYPES = [{ description: "LCCbyg projekt", accept: { "application/xml": [".lccxml"] } }];
    const RECENT_MAX = 10;
    const EXIT_KEY = "lcc_snapshot_exit";

    const hasFsAccess = () => typeof window.showOpenFilePicker === "function"
        && typeof window.showSaveFilePicker === "function";

    // The file the project came from (or was last saved as): {name, handle|null}.
    let current = null;
    // The file lccFileOpen picked, until the server has loaded it (lccFileOpened): {name, handle|null, bytes|null}.
    let picked = null;

    // ---- bytes and base64 ----------------------------------------------------------------

    function bytesToBase64(bytes) {
        let binary = "";
        const chunk = 0x8000;
        for (let i = 0; i < bytes.length; i += chunk) {
            binary += String.fromCharCode.apply(null, bytes.subarray(i, i + chunk));
        }
        return btoa(binary);
    }

    function base64ToBytes(base64) {
        const binary = atob(base64);
        const bytes = new Uint8Array(binary.length);
        for (let i = 0; i < binary.length; i++) bytes[i] = binary.charCodeAt(i);
        return bytes;
    }

    async function fileResult(file) {
        const bytes = new Uint8Array(await file.arrayBuffer());
        return { name: file.name, content: bytesToBase64(bytes), bytes: bytes };
    }

    const isAbort = e => e && (e.name === "AbortError" || e.name === "NotAllowedError");

    // ---- IndexedDB -----------------------------------------------------------------------

    let dbPromise = null;

    function openDb() {
        if (!dbPromise) {
            dbPromise = new Promise((resolve, reject) => {
                const request = indexedDB.open("lccbyg", 1);
                request.onupgradeneeded = () => {
                    const db = request.result;
                    if (!db.objectStoreNames.contains("recent")) db.createObjectStore("recent", { keyPath: "key" });
                    if (!db.objectStoreNames.contains("snapshot")) db.createObjectStore("snapshot");
                };
                request.onsuccess = () => resolve(request.result);
                request.onerror = () => { dbPromise = null; reject(request.error); };
            });
        }
        return dbPromise;
    }

    // Runs work(store) in one transaction; resolves with work's request result when the transaction is done.
    async function withStore(name, mode, work) {
        const db = await openDb();
        return new Promise((resolve, reject) => {
            const tx = db.transaction(name, mode);
            let result;
            const request = work(tx.objectStore(name));
            if (request) request.onsuccess = () => { result = request.result; };
            tx.oncomplete = () => resolve(result);
            tx.onerror = () => reject(tx.error);
            tx.onabort = () => reject(tx.error || new Error("transaction aborted"));
        });
    }

    // ---- recent files --------------------------------------------------------------------

    async function recentEntries() {
        const all = await withStore("recent", "readonly", s => s.getAll());
        return (all || []).sort((a, b) => b.time - a.time);
    }

    const newKey = () => (crypto.randomUUID ? crypto.randomUUID() : Date.now() + "-" + Math.random().toString(36).slice(2));

    // Puts a file first in the recent list: the same handle (or, without one, the same name) is replaced.
    async function remember(name, handle, bytes) {
        try {
            const entries = await recentEntries();
            let same = null;
            for (const e of entries) {
                if (handle && e.handle && await handle.isSameEntry(e.handle)) { same = e; break; }
                if (!handle && !e.handle && e.name === name) { same = e; break; }
            }
            const entry = {
                key: same ? same.key : newKey(), name: name, time: Date.now(),
                handle: handle || null, content: handle ? null : bytes
            };
            const stale = entries.filter(e => e !== same).slice(RECENT_MAX - 1);
            await withStore("recent", "readwrite", s => {
                for (const e of stale) s.delete(e.key);
                return s.put(entry);
            });
        } catch (e) {
            console.warn("[lcc] recent list not updated", e);
        }
    }

    async function permitted(handle, mode) {
        const options = { mode: mode };
        if (typeof handle.queryPermission !== "function") return true;
        if (await handle.queryPermission(options) === "granted") return true;
        return await handle.requestPermission(options) === "granted";
    }

    window.lccRecentSupported = () => typeof indexedDB !== "undefined";

    window.lccRecentList = async () => (await recentEntries()).map(e => e.name + "|" + e.key);

    window.lccRecentOpen = async (entry) => {
        const text = String(entry || "");
        const bar = text.indexOf("|");
        const key = bar >= 0 ? text.substring(bar + 1) : text;
        const name = bar >= 0 ? text.substring(0, bar) : text;
        const entries = await recentEntries();
        const found = entries.find(e => e.key === key) || entries.find(e => e.name === name);
        if (!found) return null;
        try {
            let result;
            if (found.handle) {
                if (!await permitted(found.handle, "read")) return null;
                result = await fileResult(await found.handle.getFile());
            } else if (found.content) {
                result = { name: found.name, content: bytesToBase64(found.content), bytes: found.content };
            } else {
                return null;
            }
            current = { name: result.name, handle: found.handle || null };
            await remember(result.name, found.handle || null, result.bytes);
            return { name: result.name, content: result.content };
        } catch (e) {
            console.warn("[lcc] recent file could not be opened", e);
            return null;
        }
    };

    // ---- picking and saving files --------------------------------------------------------

    // <input type=file>: resolves with the picked File, or null when the user cancels.
    function pickWithInput(accept) {
        return new Promise(resolve => {
            const input = document.createElement("input");
            input.type = "file";
            if (accept) input.accept = accept;
            input.style.display = "none";
            let done = false;
            const finish = file => {
                if (done) return;
                done = true;
                input.remove();
                resolve(file);
            };
            input.addEventListener("change", () => finish(input.files && input.files.length ? input.files[0] : null));
            input.addEventListener("cancel", () => finish(null));
            document.body.appendChild(input);
            input.click();
        });
    }

    function download(bytes, name, contentType) {
        const blob = new Blob([bytes], { type: contentType || "application/octet-stream" });
        const url = URL.createObjectURL(blob);
        const a = document.createElement("a");
        a.href = url;
        a.download = name;
        a.style.display = "none";
        document.body.appendChild(a);
        a.click();
        a.remove();
        setTimeout(() => URL.revokeObjectURL(url), 60000);
    }

    async function writeTo(handle, bytes) {
        const writable = await handle.createWritable();
        await writable.write(bytes);
        await writable.close();
    }

    function typesFor(name, contentType) {
        const dot = name.lastIndexOf(".");
        if (dot < 0) return undefined;
        const mime = /^[\w.+-]+\/[\w.+-]+$/.test(contentType || "") ? contentType : "application/octet-stream";
        return [{ description: name.substring(dot + 1).toUpperCase(), accept: { [mime]: [name.substring(dot)] } }];
    }

    window.lccFileOpen = async () => {
        try {
            if (hasFsAccess()) {
                const [handle] = await window.showOpenFilePicker({ types: PROJECT_TYPES, multiple: false });
                const result = await fileResult(await handle.getFile());
                picked = { name: result.name, handle: handle, bytes: null };
                return { name: result.name, content: result.content };
            }
            const file = await pickWithInput(".lccxml");
            if (!file) return null;
            const result = await fileResult(file);
            picked = { name: result.name, handle: null, bytes: result.bytes };
            return { name: result.name, content: result.content };
        } catch (e) {
            if (isAbort(e)) return null;
            throw e;
        }
    };

    // The server loaded the picked file: it becomes the current file and goes first in the recent list.
    window.lccFileOpened = async () => {
        if (!picked) return;
        current = { name: picked.name, handle: picked.handle };
        await remember(picked.name, picked.handle, picked.bytes);
        picked = null;
    };

    window.lccOpenBytes = async (accept) => {
        try {
            let file;
            if (hasFsAccess()) {
                const extensions = String(accept || "").split(",").map(x => x.trim()).filter(x => x.startsWith("."));
                const options = { multiple: false };
                if (extensions.length) options.types = [{ description: extensions.join(", "), accept: { "application/octet-stream": extensions } }];
                const [handle] = await window.showOpenFilePicker(options);
                file = await handle.getFile();
            } else {
                file = await pickWithInput(accept);
                if (!file) return null;
            }
            const result = await fileResult(file);
            return { name: result.name, content: result.content };
        } catch (e) {
            if (isAbort(e)) return null;
            throw e;
        }
    };

    window.lccFileHasHandle = () => !!(current && current.handle);

    window.lccFileSave = async (base64) => {
        if (!current || !current.handle) return null;
        try {
            if (!await permitted(current.handle, "readwrite")) return null;
            await writeTo(current.handle, base64ToBytes(base64));
            await remember(current.name, current.handle, null);
            return current.name;
        } catch (e) {
            console.warn("[lcc] save failed", e);
            return null;
        }
    };

    window.lccFileSaveAs = async (base64, suggestedName) => {
        const bytes = base64ToBytes(base64);
        try {
            if (hasFsAccess()) {
                const handle = await window.showSaveFilePicker({ suggestedName: suggestedName, types: PROJECT_TYPES });
                await writeTo(handle, bytes);
                current = { name: handle.name, handle: handle };
                await remember(handle.name, handle, null);
                return handle.name;
            }
            download(bytes, suggestedName, "application/xml");
            current = { name: suggestedName, handle: null };
            await remember(suggestedName, null, bytes);
            return suggestedName;
        } catch (e) {
            if (isAbort(e)) return null;
            throw e;
        }
    };

    window.lccFileSaveBytesAs = async (base64, name, contentType) => {
        const bytes = base64ToBytes(base64);
        try {
            if (hasFsAccess()) {
                const options = { suggestedName: name };
                const types = typesFor(name || "", contentType);
                if (types) options.types = types;
                const handle = await window.showSaveFilePicker(options);
                await writeTo(handle, bytes);
                return handle.name;
            }
            download(bytes, name, contentType);
            return name;
        } catch (e) {
            if (isAbort(e)) return null;
            throw e;
        }
    };

    // ---- window title --------------------------------------------------------------------

    window.lccSetWindowTitle = (title) => { document.title = title; };

    // ---- clipboard -----------------------------------------------------------------------

    window.lccClipboardWrite = async (text) => {
        try {
            await navigator.clipboard.writeText(text);
        } catch (e) {
            // No async clipboard (insecure context) or no permission: the old copy command.
            const area = document.createElement("textarea");
            area.value = text;
            area.style.position = "fixed";
            area.style.opacity = "0";
            document.body.appendChild(area);
            area.select();
            document.execCommand("copy");
            area.remove();
        }
    };

    window.lccClipboardRead = async () => await navigator.clipboard.readText();

    // ---- project snapshot (one slot) -----------------------------------------------------

    window.lccSnapshotWrite = async (metaJson, bytes) => {
        try {
            const data = bytes instanceof Uint8Array ? bytes : new Uint8Array(bytes || []);
            await withStore("snapshot", "readwrite", s => s.put({ meta: metaJson, bytes: data }, "current"));
            localStorage.removeItem(EXIT_KEY);
            return { ok: true, error: null, bytes: data.length };
        } catch (e) {
            return { ok: false, error: String(e && e.message || e), bytes: 0 };
        }
    };

    window.lccSnapshotPeek = async () => {
        const record = await withStore("snapshot", "readonly", s => s.get("current"));
        return record ? record.meta : null;
    };

    window.lccSnapshotRead = async () => {
        const record = await withStore("snapshot", "readonly", s => s.get("current"));
        return record ? { meta: record.meta, bytes: record.bytes } : null;
    };

    window.lccSnapshotClear = async () => {
        await withStore("snapshot", "readwrite", s => s.delete("current"));
        localStorage.removeItem(EXIT_KEY);
    };

    window.lccSnapshotRegisterLifecycle = (dotnetRef) => {
        document.addEventListener("visibilitychange", () => {
            if (document.visibilityState === "hidden") dotnetRef.invokeMethodAsync("OnHiddenAsync").catch(() => { });
        });
        window.addEventListener("pagehide", () => {
            dotnetRef.invokeMethodAsync("OnPageHideAsync").catch(() => { });
        });
    };

    // Synchronous on purpose: the page is going away.
    window.lccSnapshotMarkExit = (dirty) => {
        try {
            localStorage.setItem(EXIT_KEY, JSON.stringify({ dirty: !!dirty, at: new Date().toISOString() }));
        } catch (e) { /* storage unavailable */ }
    };

    // ---- html report and printing --------------------------------------------------------

    window.getComponentHtml = (id) => {
        const element = document.getElementById(id);
        return element ? element.innerHTML : "";
    };

    // Prints one element with the page's styles, in a hidden frame.
    window.lccPrintElement = (id) => {
        const element = document.getElementById(id);
        if (!element) return;
        const frame = document.createElement("iframe");
        frame.style.position = "fixed";
        frame.style.width = "0";
        frame.style.height = "0";
        frame.style.border = "0";
        document.body.appendChild(frame);
        const doc = frame.contentDocument;
        const styles = Array.from(document.querySelectorAll("link[rel=stylesheet], style"))
            .map(s => s.outerHTML).join("");
        doc.open();
        doc.write("<!DOCTYPE html><html><head><base href=\"" + document.baseURI + "\">" + styles
            + "</head><body>" + element.outerHTML + "</body></html>");
        doc.close();
        const print = () => {
            frame.contentWindow.focus();
            frame.contentWindow.print();
            setTimeout(() => frame.remove(), 1000);
        };
        if (doc.readyState === "complete") setTimeout(print, 250);
        else frame.onload = print;
    };
})();
