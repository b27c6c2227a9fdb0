// Stand-in for Toolbelt.Blazor.HotKeys2's script: a keydown listener on the document. When a key
// combination that .NET registered is pressed outside the excluded elements, the browser's default
// is prevented and the .NET HotKeysContext is called back with the shortcut's index.
const EXCLUDE_INPUT_TEXT = 1, EXCLUDE_INPUT_NON_TEXT = 2, EXCLUDE_TEXTAREA = 4, EXCLUDE_CONTENT_EDITABLE = 8;
const TEXT_TYPES = ["text", "search", "email", "password", "tel", "url", "number"];
const listeners = new Map();
let nextHandle = 1;

function whereOf(target) {
    if (!target) return 0;
    if (target.isContentEditable) return EXCLUDE_CONTENT_EDITABLE;
    const tag = (target.tagName || "").toUpperCase();
    if (tag === "TEXTAREA") return EXCLUDE_TEXTAREA;
    if (tag === "INPUT") {
        const type = (target.type || "text").toLowerCase();
        return TEXT_TYPES.includes(type) ? EXCLUDE_INPUT_TEXT : EXCLUDE_INPUT_NON_TEXT;
    }
    return 0;
}

export function attach(dotnetRef, keys) {
    const handler = (ev) => {
        if (ev.repeat) return;
        const where = whereOf(ev.target);
        const index = keys.findIndex(k => k.code === ev.code && k.ctrl === ev.ctrlKey && k.shift === ev.shiftKey
            && k.alt === ev.altKey && k.meta === ev.metaKey && (k.exclude & where) === 0);
        if (index < 0) return;
        ev.preventDefault();
        dotnetRef.invokeMethodAsync("OnHotKey", index).catch(() => { });
    };
    const handle = nextHandle++;
    listeners.set(handle, handler);
    document.addEventListener("keydown", handler);
    return handle;
}

export function detach(handle) {
    const handler = listeners.get(handle);
    if (handler) {
        document.removeEventListener("keydown", handler);
        listeners.delete(handle);
    }
}
