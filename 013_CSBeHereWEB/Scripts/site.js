// The pages' glue: elements with data-url load that partial; forms with data-target post over AJAX
// and show the answer there; a JSON answer {status, message} is shown in the dialog; checkboxes with
// data-toggle-url send their state; buttons with data-close close the dialog; buttons with data-post
// post their URL, and a confirm-… button of the answered message box posts it again confirmed;
// inputs with data-reload reload the listed containers with their value.
(function () {
    function request(url, options) {
        options = options || {};
        options.credentials = 'same-origin';
        options.headers = { 'X-Requested-With': 'XMLHttpRequest' };
        return fetch(url, options).then(function (response) {
            var json = (response.headers.get('Content-Type') || '').indexOf('json') >= 0;
            return (json ? response.json() : response.text()).then(function (body) {
                return { status: response.status, json: json, body: body };
            });
        });
    }

    function show(target, answer) {
        var dialog = document.getElementById('dialog');
        if (answer.json) {
            dialog.textContent = typeof answer.body === 'string' ? answer.body : answer.body.message;
            document.querySelectorAll('[data-url]').forEach(load);
        } else if (answer.status === 202 || !target || target === dialog) {
            dialog.innerHTML = answer.body;
            init(dialog);
        } else {
            target.innerHTML = answer.body;
            init(target);
        }
    }

    function load(element) {
        request(element.getAttribute('data-url')).then(function (answer) { show(element, answer); });
    }

    function init(root) {
        root.querySelectorAll('[data-url]').forEach(load);
        root.querySelectorAll('form[data-target]').forEach(function (form) {
            form.addEventListener('submit', function (e) {
                e.preventDefault();
                request(form.action, { method: 'POST', body: new URLSearchParams(new FormData(form)) })
                    .then(function (answer) { show(document.getElementById(form.getAttribute('data-target')), answer); });
            });
        });
        root.querySelectorAll('[data-reload]').forEach(function (input) {
            input.addEventListener('change', function () {
                input.getAttribute('data-reload').split(' ').forEach(function (id) {
                    var element = document.getElementById(id);
                    var url = new URL(element.getAttribute('data-url'), location.href);
                    url.searchParams.set(input.name, input.value);
                    element.setAttribute('data-url', url.pathname + url.search);
                    if (element.tagName === 'A') element.href = url.pathname + url.search; else load(element);
                });
            });
        });
        root.querySelectorAll('[data-toggle-url]').forEach(function (box) {
            box.addEventListener('change', function () {
                request(box.getAttribute('data-toggle-url') + '?enable=' + box.checked, { method: 'POST' })
                    .then(function (answer) { show(null, answer); });
            });
        });
    }

    var posted;
    function post(url) {
        posted = url;
        request(url, { method: 'POST' }).then(function (answer) { show(null, answer); });
    }

    document.addEventListener('click', function (e) {
        if (e.target.hasAttribute('data-close'))
            document.getElementById('dialog').innerHTML = '';
        else if (e.target.hasAttribute('data-post'))
            post(e.target.getAttribute('data-post'));
        else if (e.target.id.indexOf('confirm-') === 0 && posted)
            post(posted.replace('messageBoxShowen=False', 'messageBoxShowen=True'));
    });
    document.addEventListener('DOMContentLoaded', function () { init(document); });
    window.site = { request: request, show: show, load: load };
})();
