// Task board interop: what HTML5 drag and drop of the cards needs in the browser; the component
// handles the drag events themselves.
export function initTaskBoard(element) {
    // Firefox starts a drag only when data is set on dragstart.
    element.addEventListener('dragstart', e => e.dataTransfer.setData('text/plain', ''));
    // Firefox would otherwise open the dropped data as a link.
    element.addEventListener('drop', e => e.preventDefault());
}
