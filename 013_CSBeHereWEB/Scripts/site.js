// The pages' glue: elements with data-url load that partial; forms with data-target post over AJAX
// and show the answer there; a JSON answer {status, message} is shown in the dialog; checkboxes with
// data-toggle-url send their state; buttons with data-close close the dialog.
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
        } else if (answer.status === 202 || !target) {
            dialog.innerHTML = answer.body;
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
        root.querySelectorAll('[data-toggle-url]').forEach(function (box) {
            box.addEventListener('change', function () {
                request(box.getAttribute('data-toggle-url') + '?enable=' + box.checked, { method: 'POST' })
                    .then(function (answer) { show(null, answer); });
            });
        });
    }

    document.addEventListener('click', function (e) {
        if (e.target.hasAttribute('data-close'))
            document.getElementById('dialog').innerHTML = '';
    });
    document.addEventListener('DOMContentLoaded', function () { init(document); });
    window.site = { request: request, show: show, load: load };
})();
