// Measures the Gantt chart's timeline (the area right of the task labels) for fit-to-width.
const observers = new WeakMap();

function timeline(element) {
    return element.querySelector('.gantt-timeline-scroll');
}

/** The timeline's inner width in whole pixels. */
export function getTimelineWidth(element) {
    return Math.floor(timeline(element).clientWidth);
}

/** Calls dotNetRef.OnContainerResized(width) whenever the timeline's width changes. */
export function observeResize(element, dotNetRef) {
    let last = getTimelineWidth(element);
    const observer = new ResizeObserver(() => {
        const width = getTimelineWidth(element);
        if (width === last) return;
        last = width;
        dotNetRef.invokeMethodAsync('OnContainerResized', width);
    });
    observer.observe(timeline(element));
    observers.set(element, observer);
}

export function disposeResize(element) {
    observers.get(element)?.disconnect();
    observers.delete(element);
}
