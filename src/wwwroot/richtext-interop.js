// Interop of RichTextFieldComponent: a contenteditable editor driven by document.execCommand.
// Every function takes the editor element; its state (listeners, saved selection) is kept per editor.

const states = new WeakMap();
const linkHighlight = 'richtext-link';

export function initEditor(editor, toolbar, dotNetRef) {
    const state = { savedRange: null, linkRange: null, silent: false };
    // Each edit made in the editor (typing, paste, shortcuts) reports the new HTML.
    state.onInput = () => {
        if (!state.silent) dotNetRef.invokeMethodAsync('OnContentChanged', editor.innerHTML);
    };
    // The last selection inside the editor, restored when a command runs after the toolbar, a palette or
    // the heading list took the focus.
    state.onSelectionChange = () => {
        const range = currentRange(editor);
        if (range) state.savedRange = range.cloneRange();
    };
    editor.addEventListener('input', state.onInput);
    // A link popup closed without a link (empty URL) leaves its highlight until the editor is used again.
    editor.addEventListener('focus', clearHighlight);
    document.addEventListener('selectionchange', state.onSelectionChange);
    states.set(editor, state);
}

export function setContent(editor, html) {
    editor.innerHTML = html ?? '';
}

export function execFormatCommand(editor, command, value) {
    focusEditor(editor, false);
    return run(editor, () => document.execCommand(command, false, value ?? null));
}

/** Restores the selection held before a colour palette took the focus, then runs the command. */
export function execFormatCommandWithRestore(editor, command, value) {
    focusEditor(editor, true);
    return run(editor, () => {
        document.execCommand('styleWithCSS', false, true);
        document.execCommand(command, false, value ?? null);
        document.execCommand('styleWithCSS', false, false);
    });
}

/** Clears the inline formatting (styles, colours, alignment) and the links of the selection, or of the whole text when nothing is selected. */
export function clearAllFormatting(editor) {
    focusEditor(editor, false);
    const selection = getSelection();
    if (selection.isCollapsed) {
        const all = document.createRange();
        all.selectNodeContents(editor);
        selection.removeAllRanges();
        selection.addRange(all);
    }
    // unlink runs only when there is a link to remove: with none it still adds an empty undo step.
    const range = selection.getRangeAt(0);
    const hasLink = [...editor.querySelectorAll('a')].some(a => range.intersectsNode(a));
    return run(editor, () => {
        document.execCommand('removeFormat');
        if (hasLink) document.execCommand('unlink');
    });
}

/** {top, left} of the popup under the selection, in the editor wrapper; the selection is kept and highlighted. */
export function getLinkPopupPosition(editor) {
    const state = states.get(editor);
    let range = currentRange(editor) ?? state.savedRange;
    if (!range) {
        range = document.createRange();
        range.selectNodeContents(editor);
        range.collapse(false);
    }
    state.linkRange = range.cloneRange();
    if (window.CSS?.highlights && !range.collapsed) CSS.highlights.set(linkHighlight, new Highlight(state.linkRange));

    const rects = range.getClientRects();
    const rect = rects.length ? rects[rects.length - 1] : editor.getBoundingClientRect();
    const wrapper = editor.parentElement.getBoundingClientRect();
    const left = Math.min(rect.left - wrapper.left, wrapper.width - 300);
    return { top: rect.bottom - wrapper.top + 4, left: Math.max(0, left) };
}

/** Links the selection kept by getLinkPopupPosition to the URL (or inserts the URL as a link) and returns the HTML. */
export function applyLink(editor, url) {
    const state = states.get(editor);
    clearHighlight();
    restoreRange(editor, state.linkRange);
    state.linkRange = null;
    return run(editor, () => {
        if (getSelection().isCollapsed) {
            const a = document.createElement('a');
            a.href = url;
            a.textContent = url;
            document.execCommand('insertHTML', false, a.outerHTML);
        } else {
            document.execCommand('createLink', false, url);
        }
    });
}

export function cancelLinkHighlight(editor) {
    const state = states.get(editor);
    clearHighlight();
    if (state?.linkRange) restoreRange(editor, state.linkRange);
    if (state) state.linkRange = null;
}

export function dispose(editor) {
    const state = states.get(editor);
    if (!state) return;
    editor.removeEventListener('input', state.onInput);
    editor.removeEventListener('focus', clearHighlight);
    document.removeEventListener('selectionchange', state.onSelectionChange);
    clearHighlight();
    states.delete(editor);
}

function currentRange(editor) {
    const selection = getSelection();
    if (!selection.rangeCount) return null;
    const range = selection.getRangeAt(0);
    return editor.contains(range.commonAncestorContainer) ? range : null;
}

/** Focuses the editor with the saved selection when it lost it (or always, when asked). */
function focusEditor(editor, restore) {
    const inside = currentRange(editor) !== null;
    editor.focus();
    const saved = states.get(editor)?.savedRange;
    if ((restore || !inside) && saved) restoreRange(editor, saved);
}

function restoreRange(editor, range) {
    editor.focus();
    const selection = getSelection();
    selection.removeAllRanges();
    selection.addRange(range);
}

/** Runs the commands without reporting their input events (the caller gets the HTML back). */
function run(editor, commands) {
    const state = states.get(editor);
    state.silent = true;
    try {
        commands();
    } finally {
        state.silent = false;
    }
    return editor.innerHTML;
}

function clearHighlight() {
    if (window.CSS?.highlights) CSS.highlights.delete(linkHighlight);
}
